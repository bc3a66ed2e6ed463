using System.Collections.Generic;

/// <summary>
/// One element (system "elementItems"); element_id also names its images.
/// </summary>
public class elementDataObject : DataObject
{
	public int element_id;

	public elementDataObject()
	{
	}

	/// <summary>
	/// {element_id}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("element_id"))
			element_id = ToInt(d["element_id"]);
	}
}
