using System.Collections.Generic;

/// <summary>
/// One server answer as MiniJSON gives it: an object goes into data, a top-level array into dList.
/// errorMsg holds the transport error when the request failed.
/// </summary>
public class DataResponse
{
	public Dictionary<string, object> data;
	public List<object> dList;
	public string errorMsg;

	public DataResponse()
	{
	}
}
