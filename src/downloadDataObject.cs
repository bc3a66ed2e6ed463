using System.Collections.Generic;

/// <summary>
/// The DOWNLOAD_LIST answer: the resource files to fetch. DownloadManager needs at least one item.
/// </summary>
public class downloadDataObject : DataObject
{
	public List<downloadItemObject> dlItems = new List<downloadItemObject>();

	public downloadDataObject()
	{
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// {dlItems: [{download_id, name, path, saveto, type, filesize, version, platform,
	/// parts?: [{name, filesize}]}]}
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null || !d.ContainsKey("dlItems"))
			return;

		dlItems = new List<downloadItemObject>();
		List<object> l = d["dlItems"] as List<object>;
		if (l != null)
		{
			for (int i = 0; i < l.Count; i++)
			{
				downloadItemObject o = new downloadItemObject();
				o.ProcessObject(l[i]);
				dlItems.Add(o);
			}
		}
	}
}
