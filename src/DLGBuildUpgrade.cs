/*
 * Runs the upgrade dialog for one placed building. SetData must run first: it fills the name, the
 * current attribute values, the next level's cost and build time, and a hidden 3D preview, and it
 * decides whether the upgrade can be bought. Proc then alternates the attributes between current
 * values and per-level increments, while FinishPopup and Close show and hide the preview.
 * DoUpgrade sends the level-up request, offers to cover a gold or lumber shortfall with crystals,
 * or explains the refusal. OnUpgradeFinish takes the server reply and closes with ret 2, and
 * Cancel closes with ret 1.
 */
using System;
using UnityEngine;
using Boomlagoon.JSON;

public class DLGBuildUpgrade : CommonPopup
{
	private buildDataObject bdat;
	public int build_id;
	public shadowText V_name;
	public shadowText V_desc;
	public shadowText V_type;
	public shadowText[] V_attname;
	public shadowText[] V_attval;
	public exSprite[] paytype;
	public shadowText buttonText;
	public shadowText timeText;

	private KuniHomeBuild build;
	public int level = 1;
	bool canBuy;
	private bool castleLevelTooLow = false;
	private bool goldLumberInsuff = false;
	private bool builderBusy;
	private bool crystalNotEnough;
	private int crystalUse;
	private GameObject model_3d;
	/// <summary>
	/// Seconds needed for the next level, kept for the completion notification in RequestlevelUp.
	/// </summary>
	private int ttbuildseconds;
	/// <summary>
	/// Countdown to the next attribute swap; blinkSw is 0 while current values show and 1 while
	/// increments show.
	/// </summary>
	private float blinkT = 2f;
	private int blinkSw = 0;
	private bool isRequesting;

	/// <summary>
	/// lvl is the current level: attribute arrays are read at lvl-1, while payment and buildtime
	/// are read at lvl for the step to lvl+1, so lvl 3 shows att_val1[2] and costs payment[3].
	/// </summary>
	public void SetData(KuniHomeBuild bld, int lvl)
	{
		build = bld;
		build_id = build.userDat.build_id;
		bdat = build.data;
		level = lvl;
		
		V_name.SetText(bdat.name+" Lv."+lvl+"→"+(lvl+1));
		V_desc.SetText(bdat.desc);
		
		// An att_showN of 1 shows slot N with its current value, any other value hides the slot,
		// and slot 5 is always hidden.
		if (bdat.att_show1 == 1)
			SetAttString(bdat.att_type1, 0, bdat.att_val1[level-1].ToString(), 0);
		else
			SetAttString(0, 0, string.Empty, 0);
		if (bdat.att_show2 == 1)
			SetAttString(bdat.att_type2, 1, bdat.att_val2[level-1].ToString(), 0);
		else
			SetAttString(0, 1, string.Empty, 0);
		if (bdat.att_show3 == 1)
			SetAttString(bdat.att_type3, 2, bdat.att_val3[level-1].ToString(), 0);
		else
			SetAttString(0, 2, string.Empty, 0);
		if (bdat.att_show4 == 1)
			SetAttString(bdat.att_type4, 3, bdat.att_val4[level-1].ToString(), 0);
		else
			SetAttString(0, 3, string.Empty, 0);
		if (bdat.att_show5 == 1)
			SetAttString(bdat.att_type5, 4, bdat.att_val5[level-1].ToString(), 0);
		else
			SetAttString(0, 4, string.Empty, 0);
		SetAttString(0, 5, string.Empty, 0);
		
		switch ((SERVER_BUILD_TYPE)bdat.build_type)
		{
			case SERVER_BUILD_TYPE.STANDARD:
				V_type.SetText(LocalStrings.getText("STORAGE"));
				break;
			case SERVER_BUILD_TYPE.DEFENSE:
				V_type.SetText(LocalStrings.getText("DEFENSE_FACILITY"));
				break;
			case SERVER_BUILD_TYPE.RESOURCE:
				V_type.SetText(LocalStrings.getText("PRODUCTION"));
				break;
			case SERVER_BUILD_TYPE.SPECIAL:
				V_type.SetText(LocalStrings.getText("SPECIAL"));
				break;
			case SERVER_BUILD_TYPE.CATAPULT:
				V_type.SetText(LocalStrings.getText("CATAPULT"));
				break;
		}
		
		buttonText.SetText(bdat.payment[level].ToString());
		int ptyp = bdat.pay_type;
		for (int i = 0; i < paytype.Length; i++)
		{
			paytype[i].gameObject.SetActive(i == ptyp);
		}
		
		ttbuildseconds = bdat.buildtime[level];
		timeText.SetText(xUtil.GetTimeRemainString2((float)ttbuildseconds));
		
		// 1 is the default close result, the same as Cancel; only OnUpgradeFinish sets 2.
		ret = 1;
		
		builderBusy = false;
		// Build id 40 skips the builder check, so it can be upgraded even when every builder is
		// busy.
		if (bdat.build_id != 40)
			builderBusy = DataManager.inst.KuniPower.kuni_builder_busy >= DataManager.inst.KuniPower.kuni_builder; 
		
		goldLumberInsuff = false;
		crystalNotEnough = false;
		canBuy = false;
		// At most one of canBuy, goldLumberInsuff and crystalNotEnough ends up true, and none of
		// them when builders are busy; DoUpgrade chooses its path from these flags.
		if (!builderBusy)
		{
			if (ptyp == 0) {
				if (DataManager.inst.coins >= (UInt64)bdat.payment[level])
					canBuy = true;
				else
					goldLumberInsuff = true;
			} else if (ptyp == 1) {
				if (DataManager.inst.lumber >= (UInt64)bdat.payment[level])
					canBuy = true;
				else
					goldLumberInsuff = true;
			} else if (ptyp == 2) {
				if (DataManager.inst.crystals >= (UInt64)bdat.payment[level])
					canBuy = true;
				else
					crystalNotEnough = true;
			}
		}
		
		// Unless the fourth attribute type is 81, a building whose level has reached kuni_castle
		// cannot upgrade: with kuni_castle 5, level 4 may upgrade but level 5 may not.
		if (bdat.att_type4 != 81)
		{
			if (level >= DataManager.inst.KuniPower.kuni_castle)
			{
				castleLevelTooLow = true;
				canBuy = false;
			}
		}

		Transform tras = base.transform.Find("mod3d/model");
		// The prefab path holds both the id and the current level, so id 7 at level 2 loads
		// prefabs/buildings/kuni/bld7/bld_7_2.
		model_3d = Instantiate(Resources.Load("prefabs/buildings/kuni/bld"+build_id+"/bld_"+build_id+"_"+level)) as GameObject;
		model_3d.transform.parent = tras;
		xUtil.SetLayerDeep(model_3d.transform, 12);//it has children...
		// Particles are stopped and their renderers disabled so that the preview shows only the
		// static model, which stays inactive until FinishPopup.
		ParticleSystem[] parts = model_3d.GetComponentsInChildren<ParticleSystem>(true);
		foreach(ParticleSystem part in parts){
			part.Stop();
			part.enableEmission =false;
		}
		ParticleRenderer[] parrs = model_3d.GetComponentsInChildren<ParticleRenderer>(true);
		foreach(ParticleRenderer parr in parrs){
			parr.enabled = false;
		}
		// build_type 2 gets a smaller scale (0.5 rather than 0.65) and sits 10 units lower.
		model_3d.transform.localPosition = (bdat.build_type == 2)?new Vector3(40f,-40f,0f):new Vector3(40f,-30f,0f);
		model_3d.transform.localScale = (bdat.build_type == 2)?Vector3.one*0.5f:Vector3.one*0.65f;
		model_3d.transform.localEulerAngles = new Vector3(0f,270f,0f);
		model_3d.SetActive(false);
	}

	public override void Proc()
	{
		base.Proc();

		// Every 2 seconds the slots swap: with att_val1 = {10, 15} at level 1, the first slot
		// alternates between a white "10" and a green "+5".
		blinkT -= Time.deltaTime;
		if (blinkT <= 0f)
		{
			if (blinkSw == 0)
			{
				SetAttString(bdat.att_type1, 0, "+"+(bdat.att_val1[level]-bdat.att_val1[level-1]), 1);
				SetAttString(bdat.att_type2, 1, "+"+(bdat.att_val2[level]-bdat.att_val2[level-1]), 1);
				SetAttString(bdat.att_type3, 2, "+"+(bdat.att_val3[level]-bdat.att_val3[level-1]), 1);
				SetAttString(bdat.att_type4, 3, "+"+(bdat.att_val4[level]-bdat.att_val4[level-1]), 1);
				SetAttString(bdat.att_type5, 4, "+"+(bdat.att_val5[level]-bdat.att_val5[level-1]), 1);
				SetAttString(0, 5, string.Empty, 0);
				
				if (bdat.att_show1 == 1)
					SetAttString(bdat.att_type1, 0, "+"+(bdat.att_val1[level]-bdat.att_val1[level-1]), 1);
				else
					SetAttString(0, 0, string.Empty, 0);
				if (bdat.att_show2 == 1)
					SetAttString(bdat.att_type2, 1, "+"+(bdat.att_val2[level]-bdat.att_val2[level-1]), 1);
				else
					SetAttString(0, 1, string.Empty, 0);
				if (bdat.att_show3 == 1)
					SetAttString(bdat.att_type3, 2, "+"+(bdat.att_val3[level]-bdat.att_val3[level-1]), 1);
				else
					SetAttString(0, 2, string.Empty, 0);
				if (bdat.att_show4 == 1)
					SetAttString(bdat.att_type4, 3, "+"+(bdat.att_val4[level]-bdat.att_val4[level-1]), 1);
				else
					SetAttString(0, 3, string.Empty, 0);
				if (bdat.att_show5 == 1)
					SetAttString(bdat.att_type5, 4, "+"+(bdat.att_val5[level]-bdat.att_val5[level-1]), 1);
				else
					SetAttString(0, 4, string.Empty, 0);
				SetAttString(0, 5, string.Empty, 0);

				blinkSw = 1;
			}
			else
			{
				if (bdat.att_show1 == 1)
					SetAttString(bdat.att_type1, 0, bdat.att_val1[level-1].ToString(), 0);
				else
					SetAttString(0, 0, string.Empty, 0);
				if (bdat.att_show2 == 1)
					SetAttString(bdat.att_type2, 1, bdat.att_val2[level-1].ToString(), 0);
				else
					SetAttString(0, 1, string.Empty, 0);
				if (bdat.att_show3 == 1)
					SetAttString(bdat.att_type3, 2, bdat.att_val3[level-1].ToString(), 0);
				else
					SetAttString(0, 2, string.Empty, 0);
				if (bdat.att_show4 == 1)
					SetAttString(bdat.att_type4, 3, bdat.att_val4[level-1].ToString(), 0);
				else
					SetAttString(0, 3, string.Empty, 0);
				if (bdat.att_show5 == 1)
					SetAttString(bdat.att_type5, 4, bdat.att_val5[level-1].ToString(), 0);
				else
					SetAttString(0, 4, string.Empty, 0);
				SetAttString(0, 5, string.Empty, 0);
				
				blinkSw = 0;
			}

			blinkT = 2f;
		}
	}

	public override void FinishPopup()
	{
		base.FinishPopup();
		// The preview becomes active only once the popup has finished opening, and Close hides it
		// again.
		model_3d.SetActive(true);
	}

	public override void Close(string x)
	{
		base.Close(x);
		model_3d.SetActive(false);
	}

	/// <summary>
	/// An attid of 0 hides both labels of slot ix; otherwise the attribute name gets a full-width
	/// colon and the value is tinted green for diff 1 and white for any other diff.
	/// </summary>
	void SetAttString(int attid, int ix, string val, int diff) //0:normal 1:blink
	{
		if (attid != 0)
		{
			V_attname[ix].SetText(GetAttTypeString(attid)+"：");
			V_attval[ix].SetText(val);
			if (diff == 1)
				V_attval[ix].SetColor(Color.green,Color.black);
			else
				V_attval[ix].SetColor(Color.white,Color.black);
		}
		else
		{
			V_attname[ix].gameObject.SetActive(false);
			V_attval[ix].gameObject.SetActive(false);
		}
	}

	string GetAttTypeString(int t)
	{
		buildAttrTypeObject bob = DataMaster.instance.kuniData.GetBuildAttrType(t);
		if (bob != null) return bob.name;
		// An unknown attribute type is shown as "undef".
		return "undef";
	}

	public void DoUpgrade()
	{
		// canBuy already holds the builder, funds and castle-level checks made in SetData, so they
		// are not repeated here.
		if (canBuy) {
			RequestlevelUp();
		} else {
			// Crystals are offered only for a gold or lumber shortfall while builders are free and
			// the castle level allows the upgrade; the price is shortfall/1000 + 1, so 2500 short
			// costs 3 crystals.
			if(goldLumberInsuff && !castleLevelTooLow && !builderBusy) {
				int shortval = 0;
				int cryuse = 0;
				int oreshortval = 0;
				
				buildDataObject bob = build.data;
				
				GameObject botxt = (GameObject)Instantiate(Resources.Load("gui/popup/DLGBuyWithCrystal"));
				if (botxt != null){
					DLGBuyWithCrystal cp = botxt.GetComponent<DLGBuyWithCrystal>();
					if (cp != null){
						cp.zPosition = -1500f;
						cp.yPosition = -100f;
						if (bob.pay_type == 0){
							shortval = bob.payment[level] - (int)DataManager.inst.coins;
							cryuse = (shortval / 1000) + 1;
							cp.SetGoldAmount(shortval,cryuse);
						} else {
							oreshortval = bob.payment[level] - (int)DataManager.inst.lumber;
							cryuse = (oreshortval / 1000) + 1;
							cp.SetOreAmount(oreshortval,cryuse);
						}
						
						cp. OnClose += delegate(int ret2) {
							if (ret2 == 2) {
								if ((long)DataManager.inst.crystals >= cryuse){
									// RequestlevelUp copies crystalUse into its request before
									// returning, so the flag is back to 0 for any later request.
									crystalUse = 1;
									RequestlevelUp();
									crystalUse = 0;
								} else {
									GameObject denyObj = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirmDeny"));
									if (denyObj != null) {
										CommonPopup cm = denyObj.GetComponent<CommonPopup>();
										if (cm != null) {
											cm.SetMessage(LocalStrings.getText("NOT_ENOUGH_CRYSTAL_ASK_TO_SHOP"));
											cm.OnClose += delegate(int ret3) {
												if (ret3 == 2) {
													MenuMain.inst.ShopTypeId = 0;
													MenuMain.inst.LoadScreen("ScreenShopCrystal");
													// Accepting the deny dialog opens the crystal shop
													// and also closes this upgrade popup.
													Close(string.Empty);
												}
											};
											cm.zPosition = -1500f;
											cm.yPosition = -100f;
										}
									}
								}
							}
						};
					}
				}
			} else {
				GameObject bob = (GameObject)Instantiate(Resources.Load("gui/popup/DLGConfirm"));
				if (bob != null)
				{
					CommonPopup c = bob.GetComponent<CommonPopup>();
					if (c != null)
					{
						// Refusals are ranked: castle level first, then missing crystals for
						// crystal-priced upgrades, and any other case is reported as a lack of
						// craftsmen.
						if (castleLevelTooLow)
							c.msg_text.text = LocalStrings.getText("LEVEL_MEETINGHOUSE_NOT_ENOUGH");
						else
						{
							if (crystalNotEnough)
								c.msg_text.text = LocalStrings.getText("NOT_ENOUGH_CRYSTAL");
							else
								c.msg_text.text = LocalStrings.getText("NOT_ENOUGH_CRAFTMAN");
						}
						c.zPosition = -1500f;
						c.yPosition = -100f;
					}
				}
			}
		}
	}

	public void RequestlevelUp()
	{
		// Repeated taps cannot send a second request; on success the popup closes.
		if (isRequesting)
			return;

		isRequesting = true;

		buildSetRequestParam d = new buildSetRequestParam();
		d.member_build_id = (int)build.userDat.uniqueID;
		d.crystalUse = crystalUse;
		d.build_id = build.userDat.build_id;
		DataRequest r = new DataRequest(DataRequest.REQUEST_NAME.BUILD_LV);
		r.SetParam(d as DataRequestParam);
		r.dataObject = DataMaster.instance.allDataReciever;
		// The reply handler is passed as a string, so renaming OnUpgradeFinish requires this
		// string to change too.
		DataControl.inst.StartRequest(r, this.gameObject, "OnUpgradeFinish", null, null, true);
		// A completion notification is scheduled only for upgrades paid without crystals, with the
		// notify setting on (default 1) and a build time over 180 seconds; it is set when the
		// request starts, not when the server replies.
		if (crystalUse == 0 && PlayerPrefs.GetInt("GAME_SETTING_NOTIFY_KANSEI", 1) == 1 && ttbuildseconds > 180)
			NativeAPI.SetNotify(DateTime.Now.AddSeconds((double)ttbuildseconds), CalendarUnit_X.Second, build.data.name+LocalStrings.getText("NOTIFY_BUILD"), "Play", 1, null, false, 2);
	}

	void OnUpgradeFinish()
	{
		csound.SeReq(71);
		// A result of 2 tells OnClose listeners that the server reply arrived.
		ret = 2;
		Close(string.Empty);
	}

	public void Cancel()
	{
		ret = 1;
		Close(string.Empty);
	}
}
