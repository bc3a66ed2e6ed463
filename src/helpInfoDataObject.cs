using System.Collections.Generic;

/// <summary>
/// One help page of a help category.
/// </summary>
public class helpInfoDataObject : DataObject
{
	public string title;
	public string body;

	public helpInfoDataObject()
	{
	}

	/// <summary>
	/// {title, body}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("title"))
			title = ToString(d["title"]);

		if (d.ContainsKey("body"))
			body = ToString(d["body"]);
	}
}
