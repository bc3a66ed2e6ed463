/*
 * Lists the stages of the area at main.AreaId and draws that area's part of a tiled map. Init adds
 * one tappable entry per stage; a tap sets main.battle to STAGE and main.StageId, then loads the
 * party screen. It then finds the map record with the same area id, loads its tile texture, places
 * markers for areas inside that tile, and lays dots between consecutive areas.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIScreenSelectStage : UIScreen
{
	/// <summary>
	/// Holds the area's id from user data, not the list index main.AreaId.
	/// </summary>
	int AreaId = 0;

	public xUIScroll StageList;
	public System.Action OnSelectStage;

	public shadowText AreaNameText;
	public exSprite mapSprite;
	
	public override string GetTitleName()
	{
		return LocalStrings.getText("SELECT_STAGE");
	}

	public override void Init()
	{
		base.Init();
		name = LocalStrings.getText("SELECT_STAGE");
		
		StageList.ClearCanvasData();

		// Entries stack downward 100 apart from -50: -50, -150, -250 and so on. The loop runs
		// backward, so the last stage is placed first, at the top.
		float pos = -50f;
		List<userStageDataObjectArea> areas = DataMaster.instance.userData.stageData.areas;
		AreaId = areas[main.AreaId].id;
		if (AreaId > 0 && main.AreaId < areas.Count)
		{
			List<userStageDataObjectStage> stages = areas[main.AreaId].stages;
			for (int i = stages.Count - 1; i >= 0; i--)
			{
				Color nonBorderColor = new Color(1f, 41 / 255f, 41 / 255f, 1f);
				Color newBorderColor = new Color(9 / 255f, 255 / 255f, 255 / 255f, 1f);

				GameObject newStage = Instantiate(Resources.Load("prefabs/util/stage_base")) as GameObject;
				newStage.transform.parent = StageList.canvas.transform;
				newStage.transform.localScale = Vector3.one;
				newStage.transform.localPosition = new Vector3(0, pos, -3);
				
				shadowText name = newStage.transform.Find("name").GetComponent<shadowText>();
				shadowText label = newStage.transform.Find("label").GetComponent<shadowText>();
				
				if (name != null) { name.SetText(stages[i].name); }
				if (label != null) { label.SetText(stages[i].label); }
				
				newStage.transform.Find("cover").gameObject.SetActive(false);
				newStage.transform.Find("lock").gameObject.SetActive(false);
				Transform stars = newStage.transform.Find("stars");
				newStage.GetComponent<exSpriteBorder>().color = nonBorderColor;

				// Known stages fill stars up to their count: with 3 stars, the inner child of
				// star4 and star5 is hidden. New stages hide the stars and use the other border
				// color.
				if (stages[i].isNew == 0)
				{
					newStage.transform.Find("new").gameObject.SetActive(false);

					for (int s = 1; s <= 5; s++)
					{
						Transform star = stars.Find("star" + s);
						Transform onStar = star.GetChild(0);

						if (stages[i].stars < s)
						{
							onStar.gameObject.SetActive(false);
						}
					}
				}
				else
				{
					stars.gameObject.SetActive(false);
					newStage.GetComponent<exSpriteBorder>().color = newBorderColor;
				}

				if (stages[i].isClear == 0)
				{
					newStage.transform.Find("clear").gameObject.SetActive(false);
				}


				// A copy made inside the loop, so each tap handler keeps its own index; the shared
				// for variable would hold -1 once the loop ends.
				int stage_id = i;
				xUIButton toHomeButton = newStage.GetComponent<xUIButton>();
				if (toHomeButton != null)
				{
					toHomeButton.doOnTap += (x) =>
					{
						main.battle = BATTLE_TYPE.STAGE;
						main.StageId = stage_id;
						main.LoadScreen("ScreenSelectParty");
						if (OnSelectStage != null)
						{
							OnSelectStage();
						}
					};
				}
				
				pos -= 100f;
			}

			StageList.Calc();
		}

		List<mapAreaDataObject> areaData = DataMaster.instance.systemData.mapAreaItems;
		mapAreaDataObject myAreaData = null;

		for (int i = 0; i < areaData.Count; i++)
		{
			// If several records share the id, the last one is used.
			if (areaData[i].area_id == AreaId)
			{
				myAreaData = areaData[i];
			}
		}

		if (myAreaData != null)
		{
			// Highest area id the user has. The loop below stops at the first visible area beyond
			// it, which also ends the dots for all later areas.
			int max_area = 0;
			List<userStageDataObjectArea> userAreaData = DataMaster.instance.userData.stageData.areas;
			Debug.Log("Uareas.Count" + userAreaData.Count);
			for (int i = 0; i < userAreaData.Count; i++)
			{
				if (userAreaData[i].id > max_area) { max_area = userAreaData[i].id; }
			}

			Material orgmat = mapSprite.gameObject.GetComponent<Renderer>().sharedMaterial;
			Material nmat = new Material(orgmat);
			nmat.mainTexture = DownloadManager.LoadTexture("images/map/tiles_" + myAreaData.tilen, 1);
			mapSprite.gameObject.GetComponent<Renderer>().material = nmat;

			// tilen indexes a grid four tiles wide of 256-pixel tiles: tilen 6 gives column 2, row
			// 1, so left 512 and top 256.
			int tilex = myAreaData.tilen % 4;
			int tiley = myAreaData.tilen / 4;

			int left = tilex * 256;
			int top = tiley * 256;

			float diffw = mapSprite.width / 2f;
			float diffh = mapSprite.height / 2f;

			float factor = mapSprite.width / 256f;

			float prex = 0;
			float prey = 0;
			for (int i = 0; i < areaData.Count; i++)
			{
				// Map pixels become local coordinates centered on the sprite, with y flipped:
				// width 512 gives factor 2 and diffw 256, so map_x 600 with left 512 becomes 176 -
				// 256 = -80.
				float mapx = (areaData[i].map_x - left) * factor;
				mapx -= diffw;
				float mapy = (areaData[i].map_y - top) * factor;
				mapy = mapSprite.height - mapy;
				mapy -= diffh;

				if (mapx > -diffw && mapx < diffw && mapy > -diffh && mapy < diffh)
				{
					GameObject newAreaSprite = null;
					if (max_area < areaData[i].area_id) { break; }

					if (AreaId == areaData[i].area_id)
					{
						newAreaSprite = Instantiate(Resources.Load("prefabs/util/areaPoint")) as GameObject;
					}
					else
					{
						newAreaSprite = Instantiate(Resources.Load("prefabs/util/areaUnknown")) as GameObject;
					}

					newAreaSprite.transform.parent = mapSprite.transform;
					if (AreaId == areaData[i].area_id)
					{
						newAreaSprite.transform.Find("labelbg").GetChild(0).GetComponent<shadowText>().SetText(areas[main.AreaId].name);

						newAreaSprite.transform.localPosition = new Vector3(mapx, mapy, -3f);
						// A label within 100 of an edge is moved inward: mapx -200 with diffw 256
						// moves it right by 44.
						if (mapx - 100 < -diffw)
						{
							newAreaSprite.transform.Find("labelbg").localPosition += Vector3.right * (100 - (mapx + diffw));
						}
						else if (mapx + 100 > diffw)
						{
							newAreaSprite.transform.Find("labelbg").localPosition -= Vector3.right * (100 - (diffw - mapx));
						}


						GameObject newFlagSprite = Instantiate(Resources.Load("prefabs/util/areaflag")) as GameObject;
						newFlagSprite.transform.parent = newAreaSprite.transform;
						newFlagSprite.transform.localScale = new Vector3(1f, 1f, 1f);
						newFlagSprite.transform.localPosition = new Vector3(-1.2f, 36.5f, -10f);
					}
					else
					{
						newAreaSprite.transform.localPosition = new Vector3(mapx, mapy, -3f);
						if (newAreaSprite.transform.Find("labelbg") != null)
						{
							newAreaSprite.transform.Find("labelbg").gameObject.SetActive(false);
						}
					}
				}

				// From the second area on, dots are laid every 15 units from the previous area to
				// this one if either end is inside the sprite, and each dot must itself be inside.
				if (i > 0)
				{
					if (mapx > -diffw && mapx < diffw && mapy > -diffh && mapy < diffh ||
						prex > -diffw && prex < diffw && prey > -diffh && prey < diffh)
					{
						float pd = 15;
						Vector2 prev = new Vector2(prex, prey);
						Vector2 pos2 = new Vector2(mapx, mapy);
						Vector2 dir = pos2 - prev;
						float dis = dir.magnitude;
						float p = pd;
						dir.Normalize();

						while (p < dis)
						{
							Vector2 ppos = prev + dir * p;
							if (ppos.x > -diffw && ppos.x < diffw && ppos.y > -diffh && ppos.y < diffh)
							{
								GameObject point = Instantiate(Resources.Load("prefabs/util/areaBetween")) as GameObject;
								point.transform.parent = mapSprite.transform;
								point.transform.localPosition = new Vector3(ppos.x, ppos.y, -2f);
							}
							p += pd;
						}
					}
				}

				prex = mapx;
				prey = mapy;
			}
		}
	}

	public override void Proc()
	{
		base.Proc();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

}
