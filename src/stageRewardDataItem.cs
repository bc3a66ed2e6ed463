using System.Collections.Generic;

/// <summary>
/// One stage-star reward of the STAGE_REWARD list: reward_amt is paid at stars total; junban is its
/// place in the list.
/// </summary>
public class stageRewardDataItem : DataObject
{
	public int junban;
	public int stars;
	public int reward_amt;

	public stageRewardDataItem()
	{
	}

	/// <summary>
	/// {junban, stars, reward_amt}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("junban"))
			junban = ToInt(d["junban"]);

		if (d.ContainsKey("stars"))
			stars = ToInt(d["stars"]);

		if (d.ContainsKey("reward_amt"))
			reward_amt = ToInt(d["reward_amt"]);
	}
}
