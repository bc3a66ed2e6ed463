/*
 * Sends gacha values, with ty, n and amount as strings. payment has no default, so it is sent as
 * null unless set.
 */
using UnityEngine;

public class gachaRequestParam : memberRequestParam {

	public int	ty = 0;
	public int	n = 0;
	public string race = string.Empty;

	public string payment;
	public int amount = 0;

	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("ty",ty.ToString());
		this.param.Add("n",n.ToString());
		this.param.Add("payment",payment);
		this.param.Add("amount",amount.ToString());
		this.param.Add("race",race);
	}
}
