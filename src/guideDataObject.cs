using System.Collections.Generic;

/// <summary>
/// The GUIDE answer: the entries of the guide screen.
/// </summary>
public class guideDataObject : DataObject
{
	public List<guideCategoryDataObject> guideItems;

	public guideDataObject()
	{
	}

	public override void Init()
	{
		guideItems = new List<guideCategoryDataObject>();
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// {guideItems: [{title, link, code}]}; the list is replaced when sent.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null || !d.ContainsKey("guideItems"))
			return;

		guideItems = new List<guideCategoryDataObject>();
		List<object> l = d["guideItems"] as List<object>;
		if (l != null)
		{
			for (int i = 0; i < l.Count; i++)
			{
				guideCategoryDataObject g = new guideCategoryDataObject();
				g.ProcessObject(l[i]);
				guideItems.Add(g);
			}
		}
	}
}
