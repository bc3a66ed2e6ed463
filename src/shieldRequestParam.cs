/*
 * Sends cost and span as ints after the member credential fields.
 */
using UnityEngine;

public class shieldRequestParam : memberRequestParam {

	public int cost ;
	public int span ;

	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("cost",cost);
		this.param.Add("span",span);
	}
}
