/// <summary>
/// One building of the kingdom master data; kuniDataObject fills it from "buildlist". The arrays
/// hold one entry a level: att_val1..att_val5 the attribute values, payment the cost of the
/// next level, buildtime its seconds.
/// </summary>
public class buildDataObject
{
	public int build_id;
	public string name;
	public string desc;
	public int maxlevel;
	public int rankreq;
	// 0 coins, 1 lumber, 2 crystals
	public int pay_type;
	// A SERVER_BUILD_TYPE.
	public int build_type;

	public int att_type1;
	public int att_type2;
	public int att_type3;
	public int att_type4;
	public int att_type5;

	public int att_show1;
	public int att_show2;
	public int att_show3;
	public int att_show4;
	public int att_show5;

	public float[] att_val1;
	public float[] att_val2;
	public float[] att_val3;
	public float[] att_val4;
	public float[] att_val5;

	public int[] payment;
	public int[] buildtime;
}
