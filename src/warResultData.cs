using UnityEngine;

/// <summary>
/// A placeholder result; parsing stores nothing.
/// </summary>
public class warResultData :DataObject {

	public override void Init(){
	}

	/// <summary>
	/// Process webrequest response
	/// </summary>
	public override void Process (DataResponse response)
	{
		this.ProcessObject (response.data);
	}
	
	/// <summary>
	/// Process DataObject instance
	/// </summary>
	public override void ProcessObject (object obj)
	{

	}
}
