/*
 * Sends a receipt and checksum pair of strings after the member credentials.
 */
using UnityEngine;

public class pverifyRequestParam : memberRequestParam {

	public string	receipt;
	public string	checksum;
	
	public override void SetParams()
	{
		base.SetParams();

		this.param.Add("receipt",receipt);
		this.param.Add("checksum",checksum);
	}
}
