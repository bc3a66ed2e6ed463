using UnityEngine;

public class weeklyRewardRequest : memberRequestParam {


	/// <summary>
	/// The lbtype (leaderboardtype) paramater, as used by the API to indicate what leaderboard to retrieve.
    /// </summary>
    public int lbtype = 100;

    /// <summary>
    /// The week to request the reward for.
	/// </summary>
    public int week = 1;


    /// <summary>
    /// Overrides the SetParams method and adds all the data fields listed in this class to the request parameters.
    /// </summary>
    public override void SetParams()
	{
		// lbtype starts at 100 and week at 1 unless the caller sets them.
		base.SetParams();
		
		this.param.Add("lbtype",lbtype);
        this.param.Add("week",week);
	}
}
