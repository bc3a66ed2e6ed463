using System.Collections.Generic;

/// <summary>
/// One notice of the announcement list (system "announceItems").
/// </summary>
public class announceDataObject : DataObject
{
	public int announce_id;
	public string title;
	public string body;
	public string start_date;
	public string atype;
	public int sentstamp;

	public announceDataObject()
	{
	}

	/// <summary>
	/// {announce_id, title, body, start_date, atype, sentstamp}, every key optional
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null)
			return;

		if (d.ContainsKey("announce_id"))
			announce_id = ToInt(d["announce_id"]);

		if (d.ContainsKey("title"))
			title = ToString(d["title"]);

		if (d.ContainsKey("body"))
			body = ToString(d["body"]);

		if (d.ContainsKey("start_date"))
			start_date = ToString(d["start_date"]);

		if (d.ContainsKey("atype"))
			atype = ToString(d["atype"]);

		if (d.ContainsKey("sentstamp"))
			sentstamp = ToInt(d["sentstamp"]);
	}
}
