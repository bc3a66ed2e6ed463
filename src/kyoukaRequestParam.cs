/*
 * Sends the json_char_ids string under the key char_ids, together with a target string.
 */
using UnityEngine;

public class kyoukaRequestParam : memberRequestParam {

	public string json_char_ids;
	public string target;


	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("char_ids",this.json_char_ids);
		this.param.Add("target",this.target);
	}
}
