/*
 * Its overrides are all empty, so processing a response changes nothing.
 */
using UnityEngine;

public class verifyPurchaseObject : DataObject {

	public override void Init(){
	}

	public override void DebugData (){
	}

	public override void Process (DataResponse response)
	{
	}
}
