using System.Collections.Generic;

/// <summary>
/// One entry of the guide screen: link is its address ("lobi" opens the community with code).
/// </summary>
public class guideCategoryDataObject : DataObject
{
	public string title;
	public string link;
	public string code;

	public guideCategoryDataObject()
	{
	}

	/// <summary>
	/// {title, link, code}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("title"))
			title = ToString(d["title"]);

		if (d.ContainsKey("link"))
			link = ToString(d["link"]);

		if (d.ContainsKey("code"))
			code = ToString(d["code"]);
	}
}
