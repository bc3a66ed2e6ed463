/*
 * Requests raid targets from the server on Init and on Reload. When data arrives, OnGetStageData
 * clears the list and rebuilds it. Each row shows the defender's name, rank, ring gain and loss,
 * guild, coin, ore and crystal rewards, the first defender's icon, and party totals summed over up
 * to eight slots. A tap sets up a MULTIP battle against that defender and opens party selection.
 * History opens a dialog whose callback does nothing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class UIScreenSelectMultiPlayer : UIScreen {

    public xUIScroll	StageList;
	private multipStageDataObject mpStages;

    public override string GetTitleName()
    {
        return LocalStrings.getText("RAID");
    }
    public override void Init () {
        base.Init();
        name = LocalStrings.getText("RAID");
        RequestStageData();
	}

    void RequestStageData()
    {
        memberRequestParam request = new memberRequestParam();

        mpStages = new multipStageDataObject();
        DataRequest dqRequest = new DataRequest(DataRequest.REQUEST_NAME.GET_MP_STAGE);
        dqRequest.SetParam(request);
        dqRequest.dataObject = mpStages;
        // OnGetStageData is found by this name string, so renaming it breaks the reply handling.
        DataControl.inst.StartRequest(dqRequest, gameObject, "OnGetStageData", null);
    }

    void OnGetStageData()
    {
        StageList.ClearCanvasData();

        float t = -80;

		List<multipStageDataItem> stages = mpStages.mpSearchItems;

		// Items are placed from last to first, so item Count-1 sits at y = -80, the next at -240,
		// and so on.
		for (int i = stages.Count - 1; i >= 0; i--) {
			GameObject prefab = Instantiate (Resources.Load ("prefabs/util/mp_stage_base")) as GameObject;

			prefab.transform.parent = StageList.canvas.transform;
			prefab.transform.localScale = Vector3.one;
			prefab.transform.localPosition = new Vector3 (0, t, -3.0f);

			Transform name_tr = prefab.transform.Find ("name");
			Transform rank_tr = prefab.transform.Find ("rank");
			Transform ring_tr = prefab.transform.Find ("rings");
			Transform guild_tr = prefab.transform.Find ("guild");
			Transform coins_tr = prefab.transform.Find ("coins");
			Transform crystals_tr = prefab.transform.Find ("crystals");
			Transform lumbers_tr = prefab.transform.Find ("ore");
			Transform gicon_tr = prefab.transform.Find ("gicon");

			name_tr.GetComponent<shadowText> ().SetText (stages [i].defenderName);
			rank_tr.GetComponent<shadowText> ().SetText (LocalStrings.getText("RANK") + "："+ stages [i].defenderRank.ToString ());
			// The text is gain then negated loss, so 30 and 10 show as "30/-10".
			ring_tr.GetComponent<shadowText> ().SetText (stages [i].getrings.ToString () + "/-" + stages [i].loserings.ToString ());

			guild_tr.GetComponent<shadowText> ().SetText (stages [i].defenderGuild.gname);
            coins_tr.GetComponent<shadowText> ().SetText (stages [i].getcoin.ToString ());
            lumbers_tr.GetComponent<shadowText>().SetText(stages[i].getlumber.ToString());
            crystals_tr.GetComponent<shadowText>().SetText (stages [i].getcrystal.ToString ());
            

            float totalAtk = 0, totalHp = 0, totalDef = 0;
			// There are eight party slots, cicon1 to cicon8. Filled slots add to the totals; the
			// icons of slots beyond the defender count are hidden.
			for (int j = 0; j < 8; j++) {
				if(j < stages[i].defense.defenders.Count)
				{
					int cid = stages[i].defense.defenders[j].char_id;
					// The value named hp holds the defender's level and is used as a 1-based index
					// into the per-level arrays, so level 1 reads element 0. The level must
					// therefore be at least 1.
					int hp = stages[i].defense.defenders[j].level;
					charCardDataObject c_data = DataMaster.instance.charData.GetCardDataByID(cid);
					// HP is scaled by ucount(level) / 12, so a ucount of 6 halves it; attack and
					// defense are added unscaled.
					float UcountAdd = c_data.ucount(hp) / 12.0f;
					totalAtk += c_data.attack[hp - 1];
					totalHp += c_data.hp[hp - 1] * UcountAdd;
					totalDef += c_data.defense[hp - 1];
					
					
					// Only the first defender's icon gets a texture; other filled slots keep the
					// prefab's image.
					if(j == 0)
					{
						Transform icon_tr = prefab.transform.Find("party/cicon" + (j + 1) + "/icon");

			            exSprite icon = icon_tr.GetComponent<exSprite>();
			            Material mtrl = new Material(icon.gameObject.GetComponent<Renderer>().sharedMaterial);
			            mtrl.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + cid.ToString("D7"), 1);
			            icon_tr.GetComponent<Renderer>().material = mtrl;

					}
				}else
				{
					Transform bg = prefab.transform.Find("party/cicon"+(j+1)+"/icon");

                    bg.gameObject.SetActive(false);
				}
			}
			Transform hp_tr = prefab.transform.Find("party/hp_bg/V_hp");
			Transform atk_tr = prefab.transform.Find("party/atk_bg/V_atk");
			Transform def_tr = prefab.transform.Find("party/def_bg/V_def");
			
            // Totals are truncated toward zero, so 1234.9 shows as 1234.
            hp_tr.GetComponent<shadowText>().SetText(((int)totalHp).ToString());
            atk_tr.GetComponent<shadowText>().SetText(((int)totalAtk).ToString());
            def_tr.GetComponent<shadowText>().SetText(((int)totalDef).ToString());

            // A guild_id of 0 means the defender has no guild, and the guild symbol is hidden.
            if (stages[i].defenderGuild.guild_id == 0)
            {
                gicon_tr.gameObject.SetActive(false);
            }
            else
            {
                exSprite icon_t = gicon_tr.GetComponent<exSprite>();
                Material mtrl = new Material(icon_t.gameObject.GetComponent<Renderer>().sharedMaterial);
                mtrl.mainTexture = DownloadManager.LoadTexture("images/guild/guild_" + stages[i].defenderGuild.gsymbol, 1);
                gicon_tr.GetComponent<Renderer>().material = mtrl;
            }
            
            int member_id = stages[i].defenderID;
			xUIButton ui = prefab.GetComponent<xUIButton> ();
			if (ui != null) {
				ui.doOnTap += delegate(int x) {
						main.battle = BATTLE_TYPE.MULTIP;
						main.MPMemberID = member_id;
						// Targets picked from this list always set MPRevenge to 0.
						main.MPRevenge = 0; 
						main.LoadScreen ("ScreenSelectParty");
				};
			}
			t -= 160.0f;
		}

        StageList.Calc();
    }
    

    /// <summary>
    /// OnGetStageData clears the canvas before rebuilding, so reloading replaces the rows instead
    /// of adding to them.
    /// </summary>
    public void Reload () {
        RequestStageData();
	}

    public void History()
    {
        OpenDialog("DLGMultiPlayerHistory", delegate (int s) {
        });
    }
    
    public override void Proc () {
        base.Proc();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}
}
