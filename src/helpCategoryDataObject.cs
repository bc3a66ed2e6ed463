/*
 * Reads one help category from a parsed JSON dictionary, giving each infoItems entry to
 * helpInfoDataObject. helpDataObject makes one category per helpItems entry.
 */
using System.Collections.Generic;

/// <summary>
/// One help category and its pages.
/// </summary>
public class helpCategoryDataObject : DataObject
{
	public string title;
	public List<helpInfoDataObject> infoItems = new List<helpInfoDataObject>();

	public helpCategoryDataObject()
	{
	}

	/// <summary>
	/// {title, infoItems: [{title, body}]}
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("title"))
			title = ToString(d["title"]);

		if (d.ContainsKey("infoItems"))
		{
			infoItems = new List<helpInfoDataObject>();
			// If infoItems is sent but is not a list, the category ends with no pages.
			List<object> l = d["infoItems"] as List<object>;
			if (l != null)
			{
				for (int i = 0; i < l.Count; i++)
				{
					helpInfoDataObject h = new helpInfoDataObject();
					h.ProcessObject(l[i]);
					infoItems.Add(h);
				}
			}
		}
	}
}
