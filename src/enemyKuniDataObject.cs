/// <summary>
/// Keeps an opposing kuni's building bonuses in its own KuniPowerUp, reset on Init and ResetKuni,
/// while reusing the shared kuniData building table and ApplyParam to add each level's five
/// attribute values.
/// </summary>
public class enemyKuniDataObject : userKuniData
{
	public KuniPowerUp KuniPower;
	
	// Use this for initialization
	public override void Init()
	{
		base.Init();
		KuniPower = new KuniPowerUp();
		KuniPower.Reset();			
	}

	protected override void ApplyBuildingParam(int build_id, int level)
	{
		buildDataObject bo = DataMaster.instance.kuniData.GetBuildById(build_id);
		if (bo == null)
			return;

		// Levels are 1-based: level 1 reads index 0 of each att_val array, so level must lie
		// between 1 and the array length.
		DataMaster.instance.kuniData.ApplyParam(bo.att_type1,bo.att_val1[(level-1)], KuniPower);
		DataMaster.instance.kuniData.ApplyParam(bo.att_type2,bo.att_val2[(level-1)], KuniPower);
		DataMaster.instance.kuniData.ApplyParam(bo.att_type3,bo.att_val3[(level-1)], KuniPower);
		DataMaster.instance.kuniData.ApplyParam(bo.att_type4,bo.att_val4[(level-1)], KuniPower);
		DataMaster.instance.kuniData.ApplyParam(bo.att_type5,bo.att_val5[(level-1)], KuniPower);
	}

	protected override void ResetKuni()
	{
		KuniPower = new KuniPowerUp();
		KuniPower.Reset();
	}

	protected override void SetBuilders(int builder)
	{

	}
}
