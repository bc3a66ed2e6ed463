/*
 * Sends productId, orderId, purchaseToken and checksum after the member fields. It derives from
 * memberRequestParam, not from pverifyRequestParam.
 */
using UnityEngine;

public class pverifyRequestParamAndroid : memberRequestParam {

	public string	purchaseToken;
	public string	checksum;
	public string	orderId;
	public string	productId;
	
	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("productId",productId);
		this.param.Add("orderId",orderId);
		this.param.Add("purchaseToken",purchaseToken);
		this.param.Add("checksum",checksum);
	}
}
