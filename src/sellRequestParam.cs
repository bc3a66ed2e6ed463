/*
 * Sends the json_char_ids string under the key char_ids.
 */
using UnityEngine;

public class sellRequestParam : memberRequestParam {

	public string json_char_ids;


	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("char_ids",this.json_char_ids);
	}
}
