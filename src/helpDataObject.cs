using System.Collections.Generic;

/// <summary>
/// The HELP answer: the help categories, each with its pages.
/// </summary>
public class helpDataObject : DataObject
{
	public List<helpCategoryDataObject> helpItems;

	public helpDataObject()
	{
	}

	public override void Init()
	{
		helpItems = new List<helpCategoryDataObject>();
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// {helpItems: [{title, infoItems: [{title, body}]}]}; the list is replaced when sent.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null || !d.ContainsKey("helpItems"))
			return;

		helpItems = new List<helpCategoryDataObject>();
		List<object> l = d["helpItems"] as List<object>;
		if (l != null)
		{
			for (int i = 0; i < l.Count; i++)
			{
				helpCategoryDataObject c = new helpCategoryDataObject();
				c.ProcessObject(l[i]);
				helpItems.Add(c);
			}
		}
	}
}
