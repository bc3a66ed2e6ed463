using System.Collections.Generic;

/// <summary>
/// One part of a download item that is split into parts.
/// </summary>
public class downloadPartObject : DataObject
{
	public string name;
	public int filesize;

	public downloadPartObject()
	{
	}

	/// <summary>
	/// {name, filesize}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("name"))
			name = ToString(d["name"]);

		if (d.ContainsKey("filesize"))
			filesize = ToInt(d["filesize"]);
	}
}
