using UnityEngine;

/// <summary>
/// Defines the leaderboardRequestParam class, a request paramater used to request rankings.
/// </summary>
public class leaderboardRequestParam : memberRequestParam {

    /// <summary>
    /// The fromp paramater, used to indicate what position (rank) to retrieve from.
    /// </summary>
	public int fromp;

    /// <summary>
    /// The lbtype (leaderboardtype) paramater, as used by the API to indicate what leaderboard to retrieve.
    /// </summary>
	public int lbtype;

    /// <summary>
    /// Overrides the SetParams method and adds all the data fields listed in this class to the request parameters.
    /// </summary>
    public override void SetParams()
	{
		base.SetParams();

		this.param.Add("fromp",fromp.ToString());
		this.param.Add("lbtype",lbtype.ToString());
	}
}
