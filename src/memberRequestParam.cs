using UnityEngine;

/// <summary>
/// Adds the member's credentials and an optional deep link code to a request.
/// </summary>
public class memberRequestParam : DataRequestParam {

    // The deep link code sent with the request
    public string deepLink = null;

    /// <summary>
    /// Nothing is added when DataManager.inst is null, so the request goes without member_id or
    /// access_token.
    /// </summary>
    public override void SetParams()
	{
        // The member fields are only added when the DataManager exists
        if (DataManager.inst != null)
        {
            param.Add("member_id", DataManager.inst.memberId);
            param.Add("access_token", DataManager.inst.tokenStr);
            param.Add("tutorial_step", DataManager.inst.tutorial_step);
            // Falls back to 0 when the CHAR_DATA_VERSION pref was never saved.
            param.Add("charDataVer", PlayerPrefs.GetInt("CHAR_DATA_VERSION", 0).ToString());
            param.Add("app_id", DataControl.APP_ID.ToString());

            // If we have a deep link string, add it.
            if (deepLink != null && deepLink.Length > 0)
            {
                param.Add("deeplinkcode", deepLink);
            }
        }
	}

}
