/*
 * Fills a scroll list with the stages of the area chosen in MenuMain and makes each row a button
 * that starts a stage battle. Init reads the area list from DataMaster's user data. An area with
 * no stages gets a single placeholder row. Otherwise each stage row gets its name, label, star
 * fill, new marker, clear marker and border colour. A tap stores the battle type and stage index
 * on MenuMain, loads the party-selection screen, fires OnSelectStage and closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DLGStageSelect : CommonPopup
{
	public int AreaId;

	public xUIScroll StageList;

	public Action OnSelectStage;

	public shadowText areaName;

	public DLGStageSelect()
	{
	}

	public override void Init()
	{
		base.Init();
		this.StageList.ClearCanvasData();
		MenuMain inst = MenuMain.inst;
		float num = -65f;
		List<userStageDataObjectArea> areas = DataMaster.instance.userData.stageData.areas;
		// inst.AreaId is a list index, while this.AreaId holds that area's own id.
		this.AreaId = areas[inst.AreaId].id;
		Debug.Log("AreaId " + this.AreaId);
		this.areaName.SetText(areas[inst.AreaId].name);
		// Rows are built only when the area's id is positive.
		if (this.AreaId > 0 && inst.AreaId < areas.Count)
		{
			List<userStageDataObjectStage> stages = areas[inst.AreaId].stages;
			if (stages.Count == 0)
			{
				GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("prefabs/util/stage_making"));
				gameObject.transform.parent = this.StageList.canvas.transform;
				gameObject.transform.localScale = Vector3.one;
				gameObject.transform.localPosition = new Vector3(0f, num, -3f);
			}
			// The loop walks from the last stage to the first, starting at -65 and dropping 100
			// per row. With 3 stages, index 2 sits at -65, index 1 at -165 and index 0 at -265.
			for (int i = stages.Count - 1; i >= 0; i--)
			{
				// Stages that are not new get the red border; new stages switch to the cyan one
				// and hide their stars.
				Color color = new Color(1f, 0.16078432f, 0.16078432f, 1f);
				Color color2 = new Color(0.03529412f, 1f, 1f, 1f);
				GameObject gameObject2 = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("prefabs/util/stage_base"));
				gameObject2.transform.parent = this.StageList.canvas.transform;
				gameObject2.transform.localScale = Vector3.one;
				gameObject2.transform.localPosition = new Vector3(0f, num, -3f);
				shadowText component = gameObject2.transform.Find("name").GetComponent<shadowText>();
				shadowText component2 = gameObject2.transform.Find("label").GetComponent<shadowText>();
				if(component != null)
					component.SetText(stages[i].name);
				if(component2 != null)
					component2.SetText(stages[i].label);
				gameObject2.transform.Find("cover").gameObject.SetActive(false);
				Transform transform = gameObject2.transform.Find("stars");
				gameObject2.GetComponent<exSpriteBorder>().color = color;
				if (stages[i].isNew == 0)
				{
					gameObject2.transform.Find("new").gameObject.SetActive(false);
					// Star j's fill child is hidden when the stage has fewer than j stars, so a
					// 3-star stage hides the fills of star4 and star5.
					for (int j = 1; j <= 5; j++)
					{
						Transform transform2 = transform.Find("star" + j);
						Transform child = transform2.GetChild(0);
						if (stages[i].stars < j)
						{
							child.gameObject.SetActive(false);
						}
					}
				}
				else
				{
					transform.gameObject.SetActive(false);
					gameObject2.GetComponent<exSpriteBorder>().color = color2;
				}
				gameObject2.transform.Find("lock").gameObject.SetActive(false);
				if (stages[i].isClear == 0)
				{
					gameObject2.transform.Find("clear").gameObject.SetActive(false);
				}
				// The copy gives each closure its own index. A C# for-loop variable is shared
				// across iterations, so capturing i directly would leave every button with -1
				// after the loop ends.
				int stage_id = i;
				xUIButton component3 = gameObject2.GetComponent<xUIButton>();
				if (component3 != null)
				{
					component3.doOnTap += delegate(int x)
					{
						inst.battle = BATTLE_TYPE.STAGE;
						inst.StageId = stage_id;
						inst.LoadScreen("ScreenSelectParty");
						if (this.OnSelectStage != null)
						{
							this.OnSelectStage();
						}
						this.Close(string.Empty);
					};
				}
				num -= 100f;
			}
			this.StageList.Calc();
		}
	}
}
