using System.Collections.Generic;

/// <summary>
/// The GET_TERMS answer: the text of the asked notice.
/// </summary>
public class termsDataObject : DataObject
{
	public string text;

	public termsDataObject()
	{
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// {text}
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = (Dictionary<string, object>)obj;

		if (d.ContainsKey("text"))
			text = ToString(d["text"]);
	}
}
