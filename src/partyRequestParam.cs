/*
 * Sends defaultParty as a string. When partyIds is set, it also sends every party's ids as one
 * string built by DataRequestParam.GetJSONString.
 */
using UnityEngine;

public class partyRequestParam : memberRequestParam {

	public int		defaultParty;
	public int[][]	partyIds = null;
	
	public override void SetParams()
	{
		base.SetParams();
		this.param.Add("defaultParty",this.defaultParty.ToString());

		// With a null partyIds, no partyData key is added at all.
		if (this.partyIds != null)
		{
			// Copies the jagged array into nested lists with one inner list per party, in the same
			// order, so {{1,2},{3}} becomes lists [1,2] and [3].
			System.Collections.Generic.List<System.Collections.Generic.List<int>> itemlist = new System.Collections.Generic.List<System.Collections.Generic.List<int>>();
			
			for( int i = 0 ; i < partyIds.Length ; i++)
			{
				System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
				
				for( int j = 0 ; j < partyIds[i].Length ; j++ )
				{
					list.Add(this.partyIds[i][j]);
				}
				
				itemlist.Add(list);
			}
			
			this.param.Add("partyData", DataRequestParam.GetJSONString(itemlist));
		}
	}
}
