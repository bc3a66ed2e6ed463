/// <summary>
/// One building attribute type (a kingdom bonus); kuniDataObject fills it from "buildatts".
/// </summary>
public class buildAttrTypeObject
{
	public int id;
	public string name;
	public string desc;
}
