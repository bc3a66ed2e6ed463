using System.Collections.Generic;

/// <summary>
/// The GET_TOKEN answer: the login that every later request carries (memberRequestParam), and the
/// messages that stop the boot.
/// </summary>
public class tokenDataObject : DataObject
{
	public string maintenance_msg;
	public string update_msg;

	public tokenDataObject()
	{
	}

	/// <summary>
	/// {member_id, access_token, t_promo?, inReview?, maintenance_msg?, update_msg?}
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;

		if (d.ContainsKey("member_id"))
			DataManager.inst.memberId = ToString(d["member_id"]);

		if (d.ContainsKey("access_token"))
			DataManager.inst.tokenStr = ToString(d["access_token"]);

		if (d.ContainsKey("t_promo"))
			DataManager.inst.t_promo = ToInt(d["t_promo"]);

		if (d.ContainsKey("inReview"))
			DataManager.inst.inReview = ToInt(d["inReview"]) != 0;

		if (d.ContainsKey("maintenance_msg"))
			maintenance_msg = ToString(d["maintenance_msg"]);

		if (d.ContainsKey("update_msg"))
			update_msg = ToString(d["update_msg"]);
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}
}
