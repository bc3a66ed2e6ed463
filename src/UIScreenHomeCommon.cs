/*
 * Drives the shared home-village screen: tapping a grid block either selects a building and slides
 * up a button menu for it, or opens a build list for an empty block, and menu actions open confirm
 * dialogs or send server requests. Each frame Proc eases the menu panel in or out and pulses a
 * tinted clone of the selected building. The flags buildListShowing and isRequesting gate every
 * action so only one dialog or request runs at once. Every request and several confirm dialogs end
 * in OnKanseiFinish, which plays the result effect, resets selection and flags, reloads buildings
 * and refreshes the header.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIScreenHomeCommon : UIScreen
{
	public override void Proc()
	{
		base.Proc();
		// elap feeds the highlight pulse; menuShowT counts down from MENU_SHOW_TIME to 0 and
		// drives the slide.
		float deltaTime = Time.deltaTime;
		this.elap += deltaTime;
		this.menuShowT -= Time.deltaTime;
		if (this.menuShowT < 0f)
		{
			this.menuShowT = 0f;
		}
		// Progress is the elapsed fraction of the slide: with MENU_SHOW_TIME 0.3 and menuShowT
		// 0.15, the fraction is 0.5 before easing.
		float t = TweenFunc.easeInCirc(0f, 1f, (this.MENU_SHOW_TIME - this.menuShowT) / this.MENU_SHOW_TIME);
		if (this.showDir == 1)
		{
			this.kuniM.transform.localPosition = Vector3.Lerp(this.kuniMhideV, this.kuniMshowV, t);
		}
		else if (this.showDir == -1)
		{
			this.kuniM.transform.localPosition = Vector3.Lerp(this.kuniMshowV, this.kuniMhideV, t);
		}
		// Once the countdown reaches zero the slide is over, so showDir returns to idle and the
		// menu lock set when the slide began is released.
		if (this.menuShowT == 0f && this.showDir != 0)
		{
			this.showDir = 0;
			this.buildListShowing = false;
		}
		if (this.selBlock != null)
		{
			// The highlight is built lazily, only once per selection: the building is cloned in
			// place with the same parent and transform, and the original is hidden until
			// HighlightOff restores it.
			if (this.hlBuildObj == null && this.selBlock.build != null && this.selBlock.build.go != null)
			{
				this.hlBuildObj = (UnityEngine.Object.Instantiate(this.selBlock.build.go) as GameObject);
				this.hlBuildObj.transform.parent = this.selBlock.build.go.transform.parent;
				this.hlBuildObj.transform.localPosition = this.selBlock.build.go.transform.localPosition;
				this.hlBuildObj.transform.localScale = this.selBlock.build.go.transform.localScale;
				this.hlBuildObj.transform.localRotation = this.selBlock.build.go.transform.localRotation;
				this.hlOriggo = this.selBlock.build.go;
				this.hlOriggo.SetActive(false);
				MeshRenderer[] componentsInChildren = this.hlBuildObj.GetComponentsInChildren<MeshRenderer>(true);
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					// Renderers whose object name contains "shadow" keep their shared material and
					// are not tinted; every other renderer gets its own material copy, so tinting
					// never changes the shared asset.
					if (!componentsInChildren[i].gameObject.name.Contains("shadow"))
					{
						Material material = new Material(componentsInChildren[i].sharedMaterial);
						componentsInChildren[i].material = material;
						this.hlmat.Add(material);
					}
				}
			}
			if (this.hlmat.Count > 0)
			{
				foreach (Material material in this.hlmat)
				{
					// Green and blue swing between 0 and 1 with sin(elap*5), a period of about
					// 1.26 s, while red and alpha stay 1, so the clone pulses between white and
					// red.
					this.hlBuildCol.g = (Mathf.Sin(this.elap * 5f) + 1f) * 0.5f;
					this.hlBuildCol.b = (Mathf.Sin(this.elap * 5f) + 1f) * 0.5f;
					material.color = this.hlBuildCol;
				}
			}
		}
		else
		{
			this.HighlightOff();
		}
	}

	/// <summary>
	/// Runtime material copies are destroyed by hand because they are not freed with the clone; the
	/// original object is re-enabled only if one was hidden.
	/// </summary>
	protected void HighlightOff()
	{
		if (this.hlBuildObj != null)
		{
			for (int i = 0; i < this.hlmat.Count; i++)
			{
				UnityEngine.Object.Destroy(this.hlmat[i]);
				this.hlmat[i] = null;
			}
			this.hlmat.Clear();
			UnityEngine.Object.Destroy(this.hlBuildObj);
			this.hlBuildObj = null;
			if (this.hlOriggo != null)
			{
				this.hlOriggo.SetActive(true);
				this.hlOriggo = null;
			}
		}
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound, so x falls in -11745..-4746 and z in
	/// -14014..-7015, always at height 0.
	/// </summary>
	public static Vector3 GetRandomVillagePosition()
	{
		return new Vector3((float)(-8245 + UnityEngine.Random.Range(-3500, 3500)), 0f, (float)(-10514 + UnityEngine.Random.Range(-3500, 3500)));
	}

	protected virtual void LoadVillagers()
	{
	}

	protected virtual void LoadAnimals()
	{
	}

	/// <summary>
	/// Any villager standing inside a building's box is moved to fresh random positions until one
	/// falls outside every building; onStop is called after each try, including the one that
	/// succeeds.
	/// </summary>
	public void MoveTrappedVillagers()
	{
		for (int i = 0; i < this.villagers.Count; i++)
		{
			bool isFree = !this.CheckPointInsideBuilding(this.villagers[i].gameObject.transform.position);
			while (!isFree)
			{
				Vector3 position = Vector3.zero;
				do
				{
					position = UIScreenHomeCommon.GetRandomVillagePosition();
					isFree = !this.CheckPointInsideBuilding(position);
					if (isFree)
					{
						this.villagers[i].gameObject.transform.position = position;
					}
					this.villagers[i].onStop();
				}
				while (!isFree);
			}
		}
	}

	/// <summary>
	/// Skips null entries and entries without user data; returns an empty list when nothing
	/// matches.
	/// </summary>
	public List<KuniHomeBuild> GetBuildingsByType(int build_id)
	{
		List<KuniHomeBuild> builds = new List<KuniHomeBuild>();
		for (int i = 0; i < this.homeBuilds.Count; i++)
		{
			if (this.homeBuilds[i] != null && this.homeBuilds[i].userDat != null && this.homeBuilds[i].userDat.build_id == build_id)
			{
				builds.Add(this.homeBuilds[i]);
			}
		}
		return builds;
	}

	public virtual void LoadUserBuildings()
	{
	}

	/// <summary>
	/// Tests against each building's BoxCollider world bounds, an axis-aligned box, so a point near
	/// a rotated building's corner can count as inside; every entry in homeBuilds must have a game
	/// object with a BoxCollider.
	/// </summary>
	protected bool CheckPointInsideBuilding(Vector3 pt)
	{
		for (int i = 0; i < this.homeBuilds.Count; i++)
		{
			if (this.homeBuilds[i].go.GetComponent<BoxCollider>().bounds.Contains(pt))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Ignored while a slide is running, or when the requested state already holds for the same
	/// selected slot, which keeps repeated taps from rebuilding the menu.
	/// </summary>
	public virtual void ShowMenu(bool show)
	{
		if (this.showDir != 0 || (this.menuIsUp == show && this.selBlock != null && this.menuSlot == this.selBlock.slot))
		{
			return;
		}
		if (show)
		{
			if (this.selBlock.build != null)
			{
				csound.SeReq(sfx.hud_menu_open);
				this.menuSlot = this.selBlock.slot;
				List<string> buttonNames = new List<string>();
				buttonNames.Add("info");
				int upgradeCost = -1;
				int rushCost = -1;
				// State 1 means work is still in progress, so the menu offers cancel and rush. The
				// rush cost is whole hours remaining plus one: 5400 s left gives floor(1.5)+1 = 2.
				if (this.selBlock.build.userDat.state == 1)
				{
					buttonNames.Add("cancel");
					buttonNames.Add("now");
					rushCost = (int)Mathf.Floor((this.selBlock.timer.MaxValue - this.selBlock.timer.GetValue()) / 3600f) + 1;
				}
				else
				{
					if (this.selBlock.build.userDat.level < this.selBlock.build.data.maxlevel)
					{
						int payType = this.selBlock.build.data.pay_type;
						// The upgrade price is the payment entry indexed by the current level, and
						// the button name carries the pay type as a suffix.
						upgradeCost = this.selBlock.build.data.payment[this.selBlock.build.userDat.level];
						buttonNames.Add("lv" + payType);
					}
					if (this.selBlock.build.data.build_type == 1)
					{
						buttonNames.Add("collect" + this.selBlock.build.data.att_val3[0]);
					}
					if (!this.selBlock.bSpecial)
					{
						buttonNames.Add("move");
						buttonNames.Add("ex");
					}
				}
				if (this.selBlock.build.data.build_id == 30)
				{
					buttonNames.Add("collecta");
				}
				if (this.selBlock.build.data.build_id == 45)
				{
					buttonNames.Add("engun");
				}
				float gap = 20f;
				float buttonWidth = 100f;
				// Buttons are 100 wide with a gap of 20 and centered on 0: for 3 buttons,
				// buttonLeft starts at -180 and the centers land at -120, 0 and 120.
				float buttonLeft = -(buttonNames.Count * (buttonWidth + gap)) / 2f;
				float halfStep = (buttonWidth + gap) / 2f;
				// Every old button under the panel is destroyed before the new set is built; the
				// child named "title" is kept because its text is set below.
				foreach (object obj in this.kuniM.transform)
				{
					Transform child = (Transform)obj;
					if (child.gameObject.name != "title")
					{
						UnityEngine.Object.Destroy(child.gameObject);
					}
				}
				for (int i = 0; i < buttonNames.Count; i++)
				{
					// Each button prefab is loaded from prefabs/menup/kuni_ plus the button name,
					// and its taps are sent to this screen's game object.
					GameObject buttonObj = UnityEngine.Object.Instantiate(Resources.Load("prefabs/menup/kuni_" + buttonNames[i])) as GameObject;
					buttonObj.transform.parent = this.kuniM.transform;
					buttonObj.transform.localPosition = new Vector3(buttonLeft + halfStep, -120f, -20f);
					xUIButton button = buttonObj.GetComponent<xUIButton>();
					button.actionObject = base.gameObject;
					if (rushCost > 0)
					{
						Transform crystal = buttonObj.transform.Find("crystal");
						if (crystal != null)
						{
							shadowText crystalText = crystal.GetComponent<shadowText>();
							if (crystalText != null)
							{
								crystalText.SetText(rushCost.ToString());
							}
						}
					}
					if (upgradeCost > 0)
					{
						Transform cost = buttonObj.transform.Find("cost");
						if (cost != null)
						{
							shadowText costText = cost.GetComponent<shadowText>();
							if (costText != null)
							{
								costText.SetText(upgradeCost.ToString());
								// Long costs get a smaller font: above 9,999,999 the size is 5,
								// above 999,999 it is 6, and otherwise the prefab's size is left
								// unchanged.
								if (upgradeCost > 9999999)
								{
									costText.SetSize(5f);
								}
								else if (upgradeCost > 999999)
								{
									costText.SetSize(6f);
								}
							}
						}
					}
					buttonLeft += buttonWidth + gap;
				}
			}
			// buildListShowing stays true for the whole slide so menu actions are refused until
			// Proc clears it at the end.
			this.buildListShowing = true;
			this.showDir = 1;
			this.menuShowT = this.MENU_SHOW_TIME;
			if (this.selBlock != null)
			{
				shadowText title = this.kuniM.transform.Find("title").GetComponent<shadowText>();
				title.SetText(this.selBlock.build.data.name + " Lv." + this.selBlock.build.userDat.showLevel);
			}
		}
		else if (this.menuIsUp)
		{
			this.buildListShowing = true;
			csound.SeReq(sfx.hud_menu_close);
			this.showDir = -1;
			this.menuShowT = this.MENU_SHOW_TIME;
		}
		this.menuIsUp = show;
	}

	public void ClearSelect()
	{
		this.ShowMenu(false);
		this.selBlock = null;
	}

	public void SelectBlock(GameObject block)
	{
		if (this.isRequesting)
		{
			return;
		}
		// Taps can land on a child collider, so the block component is also looked up on the
		// parent.
		KuniGridBlock kuniGridBlock = block.GetComponent<KuniGridBlock>();
		if (kuniGridBlock == null)
		{
			kuniGridBlock = block.transform.parent.GetComponent<KuniGridBlock>();
		}
		if (kuniGridBlock != null)
		{
			// In move mode every tap is consumed. A tap on a different, non-special block with the
			// same defense flag as the moving block sends the move request; if moveBlock has been
			// lost, move mode simply ends.
			if (this.isMovingBuild)
			{
				if (this.moveBlock == null)
				{
					this.EndBuildMove();
				}
				else if (kuniGridBlock != this.moveBlock && kuniGridBlock != null && this.moveBlock != null && !kuniGridBlock.bSpecial && kuniGridBlock.bDefense == this.moveBlock.bDefense)
				{
					this.RequestMoveBuilding(this.moveBlock, kuniGridBlock);
				}
				return;
			}
			// The old highlight is removed before selBlock changes, so Proc builds a new clone for
			// the new building.
			this.HighlightOff();
			this.selBlock = kuniGridBlock;
			if (this.selBlock.build != null)
			{
				// A finished building is completed on tap, a building with stock ready is
				// collected, and any other building opens the menu.
				if (this.selBlock.isKansei)
				{
					this.FinishBuild(this.selBlock);
				}
				else if (this.selBlock.isStock && this.selBlock.collectOn)
				{
					this.BuildCollect();
				}
				else
				{
					this.ShowMenu(true);
				}
				if (this.OnSelectBuildBlock != null)
				{
					this.OnSelectBuildBlock();
				}
			}
			else if (this.menuIsUp)
			{
				this.ShowMenu(false);
			}
			else if (!this.buildListShowing)
			{
				// The build-list dialog holds the menu lock and freezes the camera; closing it
				// clears the selection and releases both through CancelMenu.
				this.buildListShowing = true;
				RTSCam4.instance.locked = true;
				csound.SeReq(sfx.button_cancel);
				this.PopupScript = this.OpenDialog("DLGBuildList", delegate(int r)
				{
					this.selBlock = null;
					this.PopupScript = null;
					this.CancelMenu();
					this.Header.UpdateUser();
				}, null);
				((DLGBuildList)this.PopupScript).showFilter = kuniGridBlock.showFilter;
				if (this.OnSelectEmptyBlock != null)
				{
					this.OnSelectEmptyBlock();
				}
			}
		}
	}

	public void KuniMenu(string act)
	{
		if (this.selBlock == null)
		{
			return;
		}
		// The camera stays locked while a dialog or request follows; CancelMenu or OnKanseiFinish
		// unlock it later. Only "move" and unknown actions unlock it at once.
		RTSCam4.instance.locked = true;
		switch (act)
		{
		case "ex":
			this.BuildScrap();
			break;
		case "info":
			this.BuildInfo();
			break;
		case "lv":
			this.BuildLvUp();
			break;
		case "cancel":
			this.BuildCancel();
			break;
		case "now":
			this.BuildNow();
			break;
		case "collect":
			this.BuildCollect();
			break;
		case "collectall":
			this.BuildCollectAll();
			break;
		case "move":
			this.BuildMove();
			RTSCam4.instance.locked = false;
			break;
		case "engun":
			this.RequestTroops();
			break;
		default:
			RTSCam4.instance.locked = false;
			break;
		}
	}

	private void RequestTroops()
	{
		// Three checks each show a notice and stop: the player has no guild, reinforcements are
		// already sent, or the 300 s cooldown is still running.
		if (DataMaster.instance.userData.guildData == null || DataMaster.instance.userData.guildData.guild_id <= 0)
		{
			CommonPopup commonPopup = this.OpenDialog("DLGConfirm", delegate(int r)
			{
				RTSCam4.instance.locked = false;
			}, null);
			commonPopup.msg_text.text = LocalStrings.getText("PLEASE_JOIN_GUILD");
			return;
		}
		if (DataMaster.instance.userData.guildData != null && DataMaster.instance.userData.guildData.sendChars != null && DataMaster.instance.userData.guildData.sendChars.Count > 0)
		{
			CommonPopup commonPopup = this.OpenDialog("DLGConfirm", delegate(int r)
			{
				RTSCam4.instance.locked = false;
			}, null);
			commonPopup.msg_text.text = LocalStrings.getText("ALREADY_REINFORCEMENTS");
			return;
		}
		// Elapsed time is the stored value plus the seconds since the last user-data sync. After a
		// request the stored value becomes minus the current seconds since sync, so elapsed
		// restarts at 0: with 120 s since sync it is -120, and 200 s later elapsed is 200, leaving
		// 100 s.
		int elapsed = DataMaster.instance.userData.guildData.lastrequestval + (int)(Time.time - DataMaster.instance.userData.time);
		if (elapsed < 300)
		{
			CommonPopup commonPopup = this.OpenDialog("DLGConfirm", delegate(int r)
			{
				RTSCam4.instance.locked = false;
			}, null);
			commonPopup.msg_text.text = LocalStrings.getText("READY_TO_REINFORCEMENTS") + xUtil.GetTimeRemainString2((float)(300 - elapsed), true) + LocalStrings.unit_sec[LocalStrings.LANG];
			return;
		}
		if (MenuMain.inst.keijiban != null)
		{
			MenuMain.inst.keijiban.SendKeiMessage(LocalStrings.getText("THX_REINFORCEMENTS"), 1);
			DataMaster.instance.userData.guildData.lastrequestval = -(int)(Time.time - DataMaster.instance.userData.time);
		}
		RTSCam4.instance.locked = false;
	}

	public void BuildCollectAll()
	{
		if (this.isRequesting)
		{
			return;
		}
		if (this.buildListShowing)
		{
			return;
		}
		this.buildListShowing = true;
		this.isRequesting = true;
		memberRequestParam param = new memberRequestParam();
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.BUILD_COLLECT_ALL);
		dataRequest.SetParam(param);
		// A fresh collectAllData object receives the response; OnKanseiFinish takes its being
		// non-null as the sign to play the collect-all effect.
		this.collectAllData = new collectDataObject();
		dataRequest.dataObject = this.collectAllData;
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "OnKanseiFinish", null, null, true);
	}

	public void BuildCollect()
	{
		if (this.isRequesting)
		{
			return;
		}
		if (this.buildListShowing)
		{
			return;
		}
		this.buildListShowing = true;
		this.isRequesting = true;
		buildSetRequestParam buildSetRequestParam = new buildSetRequestParam();
		buildSetRequestParam.member_build_id = (int)this.selBlock.build.userDat.uniqueID;
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.BUILD_COLLECT);
		dataRequest.SetParam(buildSetRequestParam);
		// As with collect-all, a non-null collectData tells OnKanseiFinish to show the
		// single-collect effect at the selected building.
		this.collectData = new collectDataObject();
		dataRequest.dataObject = this.collectData;
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "OnKanseiFinish", null, null, true);
	}

	public void BuildMove()
	{
		if (this.buildListShowing)
		{
			return;
		}
		this.buildListShowing = true;
		this.isMovingBuild = true;
		// The block is saved before ClearSelect clears selBlock; move mode then waits for
		// SelectBlock to receive a target tap or for the cancel button.
		this.moveBlock = this.selBlock;
		this.ClearSelect();
		this.isRequesting = false;
		this.MoveBuildUI = (UnityEngine.Object.Instantiate(Resources.Load("prefabs/menup/bldmoveui")) as GameObject);
		Transform cancelTrans = this.MoveBuildUI.transform.Find("cancel");
		xUIButton cancel = cancelTrans.GetComponent<xUIButton>();
		this.MoveBuildUI.transform.parent = base.transform;
		this.MoveBuildUI.transform.localPosition = new Vector3(0f, 150f, -50f);
		cancel.doOnTap += delegate(int x)
		{
			this.EndBuildMove();
		};
	}

	protected void EndBuildMove()
	{
		// Clears every move-mode field and releases the menu lock; it is called from the cancel
		// button, from SelectBlock and from OnKanseiFinish.
		this.moveBlock = null;
		if (this.MoveBuildUI != null)
		{
			UnityEngine.Object.Destroy(this.MoveBuildUI);
		}
		this.isMovingBuild = false;
		this.buildListShowing = false;
	}

	protected void RequestMoveBuilding(KuniGridBlock movee, KuniGridBlock moveTo)
	{
		if (this.isRequesting)
		{
			return;
		}
		this.isRequesting = true;
		buildSetRequestParam buildSetRequestParam = new buildSetRequestParam();
		buildSetRequestParam.member_build_id = (int)movee.build.userDat.uniqueID;
		buildSetRequestParam.move_slot = moveTo.slot;
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.BUILD_MOVE);
		dataRequest.SetParam(buildSetRequestParam);
		dataRequest.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "OnKanseiFinish", null, null, true);
	}

	public void BuildCancel()
	{
		if (this.buildListShowing)
		{
			return;
		}
		this.buildListShowing = true;
		// Dialog result 2 is the confirm choice and runs the shared completion path; any other
		// result releases the lock and the camera through CancelMenu.
		CommonPopup commonPopup = this.OpenDialog("DLGBuildConfirmCancel", delegate(int r)
		{
			if (r == 2)
			{
				this.OnKanseiFinish();
			}
			else
			{
				this.CancelMenu();
			}
		}, null);
		((DLGBuildConfirmCancel)commonPopup).SetData(this.selBlock.build);
	}

	public void BuildNow()
	{
		if (this.buildListShowing)
		{
			return;
		}
		this.buildListShowing = true;
		CommonPopup commonPopup = this.OpenDialog("DLGBuildConfirmNow", delegate(int r)
		{
			if (r == 2)
			{
				// Setting isKanseiBuild before completion makes OnKanseiFinish show the level-up
				// effect and rebuild notifications.
				this.isKanseiBuild = true;
				this.OnKanseiFinish();
			}
			else
			{
				this.CancelMenu();
			}
		}, null);
		if (this.OnSelectBuildFinish != null)
		{
			this.OnSelectBuildFinish();
		}
		((DLGBuildConfirmNow)commonPopup).SetData(this.selBlock);
	}

	public void BuildScrap()
	{
		if (this.buildListShowing)
		{
			return;
		}
		this.buildListShowing = true;
		CommonPopup commonPopup = this.OpenDialog("DLGConfirmDeny", delegate(int r)
		{
			if (r == 2)
			{
				this.RequestScrap();
			}
			else
			{
				this.CancelMenu();
			}
		}, null);
		// The message shows a tenth of the current level's payment using integer division: 1234
		// gives 123.
		commonPopup.msg_text.text = string.Format(LocalStrings.getText("ASK_FOR_GOLD"), this.selBlock.build.data.payment[this.selBlock.build.userDat.level] / 10);
	}

	public void RequestScrap()
	{
		if (this.isRequesting)
		{
			return;
		}
		this.isRequesting = true;
		buildSetRequestParam buildSetRequestParam = new buildSetRequestParam();
		buildSetRequestParam.member_build_id = (int)this.selBlock.build.userDat.uniqueID;
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.BUILD_SALVAGE);
		dataRequest.SetParam(buildSetRequestParam);
		dataRequest.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "OnKanseiFinish", null, null, true);
	}

	public void BuildInfo()
	{
		if (this.buildListShowing)
		{
			return;
		}
		this.buildListShowing = true;
		CommonPopup commonPopup = this.OpenDialog("DLGBuildDetail", delegate(int r)
		{
			this.CancelMenu();
		}, null);
		DLGBuildDetail dlgbuildDetail = (DLGBuildDetail)commonPopup;
		if (dlgbuildDetail != null && this.selBlock != null && this.selBlock.build != null)
		{
			dlgbuildDetail.SetData(this.selBlock.build.data, this.selBlock.build.userDat.showLevel);
		}
	}

	protected void CancelMenu()
	{
		RTSCam4.instance.locked = false;
		this.buildListShowing = false;
	}

	public void BuildLvUp()
	{
		// The same checks that decide whether ShowMenu offers an upgrade button are repeated here,
		// and the level is captured before the dialog opens.
		if (this.selBlock == null || this.selBlock.build == null)
		{
			return;
		}
		if (this.selBlock.build.userDat.level >= this.selBlock.build.data.maxlevel)
		{
			return;
		}
		if (this.selBlock.build.userDat.state == 1)
		{
			return;
		}
		if (this.buildListShowing)
		{
			return;
		}
		this.buildListShowing = true;
		buildDataObject data = this.selBlock.build.data;
		int level = this.selBlock.build.userDat.level;
		if (this.OnSelectBuildUpgrade != null)
		{
			this.OnSelectBuildUpgrade();
		}
		CommonPopup commonPopup = this.OpenDialog("DLGBuildUpgrade", delegate(int r)
		{
			if (r == 2)
			{
				if (this.OnSelectBuildUpgradeOK != null)
				{
					this.OnSelectBuildUpgradeOK();
				}
				this.OnKanseiFinish();
			}
			else
			{
				this.CancelMenu();
			}
		}, null);
		((DLGBuildUpgrade)commonPopup).SetData(this.selBlock.build, level);
	}

	public void TouchBarrier(string arg)
	{
		this.ClearSelect();
	}

	/// <summary>
	/// isKanseiBuild is set before sending so the completion callback plays the level-up effect.
	/// </summary>
	protected void FinishBuild(KuniGridBlock block)
	{
		if (this.isRequesting)
		{
			return;
		}
		this.isRequesting = true;
		this.isKanseiBuild = true;
		buildSetRequestParam buildSetRequestParam = new buildSetRequestParam();
		buildSetRequestParam.member_build_id = (int)block.build.userDat.uniqueID;
		DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.BUILD_KANSEI);
		dataRequest.SetParam(buildSetRequestParam);
		dataRequest.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "OnKanseiFinish", null, null, true);
	}

	/// <summary>
	/// Shared completion for collect, collect-all, move, scrap, finish, rush, cancel and upgrade.
	/// The effects read selBlock before it is cleared, and the flags are reset only at the end, so
	/// no new action can start midway.
	/// </summary>
	protected void OnKanseiFinish()
	{
		RTSCam4.instance.locked = false;
		if (this.collectData != null)
		{
			GameObject effect = null;
			// The first value of att_val3 picks the effect: 1 shows ore and its sound, and any
			// other value shows coins.
			if (this.selBlock.build.data.att_val3[0] == 1f)
			{
				effect = (UnityEngine.Object.Instantiate(Resources.Load("prefabs/util/getOreEffect")) as GameObject);
				csound.SeReq(sfx.hud_resource_recieve);
			}
			else
			{
				effect = (UnityEngine.Object.Instantiate(Resources.Load("prefabs/util/getCoinEffect")) as GameObject);
				csound.SeReq(sfx.hud_gold_recieve);
			}
			NumberAndEffect numberEffect = effect.GetComponent<NumberAndEffect>();
			numberEffect.numberTex.SetNumber(this.collectData.collected);
			effect.transform.position = this.selBlock.build.go.transform.position + Vector3.up * 500f;
			numberEffect.numberTex.transform.rotation = RTSCam4.instance.GetComponent<Camera>().transform.rotation;
			this.collectData = null;
		}
		if (this.collectAllData != null)
		{
			GameObject effect = null;
			effect = (UnityEngine.Object.Instantiate(Resources.Load("prefabs/util/getAllEffect")) as GameObject);
			csound.SeReq(sfx.hud_gold_recieve);
			NumberAndEffect numberEffect = effect.GetComponent<NumberAndEffect>();
			numberEffect.numberTex.SetNumber(this.collectAllData.collectgold);
			numberEffect.numberTex2.SetNumber(this.collectAllData.collectore);
			effect.transform.position = this.selBlock.build.go.transform.position + Vector3.up * 500f;
			numberEffect.numberTex.transform.rotation = RTSCam4.instance.GetComponent<Camera>().transform.rotation;
			this.collectAllData = null;
			this.selBlock = null;
			// After collect-all, blocks holding build_id 32 or 33 are cleared and re-dirted before
			// the reload.
			for (int i = 0; i < this.blockGO.Count; i++)
			{
				if (this.blockGO[i] != null && this.blockGO[i].build != null && this.blockGO[i].build.userDat != null)
				{
					if (this.blockGO[i].build.userDat.build_id == 32 || this.blockGO[i].build.userDat.build_id == 33)
					{
						this.blockGO[i].ClearBuilding();
						this.blockGO[i].AddDirt(this.SceneNum);
					}
				}
			}
		}
		if (this.isKanseiBuild)
		{
			GameObject effect = UnityEngine.Object.Instantiate(Resources.Load("prefabs/util/levelUpEffect")) as GameObject;
			csound.SeReq(sfx.hud_build_lvup);
			NumberAndEffect numberEffect = effect.GetComponent<NumberAndEffect>();
			if (numberEffect != null)
			{
				// The effect shows level plus one because it runs before LoadUserBuildings
				// refreshes the building data.
				numberEffect.numberTex.SetNumber(this.selBlock.build.userDat.level + 1);
			}
			effect.transform.position = this.selBlock.build.go.transform.position + Vector3.up * 300f;
			effect.transform.rotation = RTSCam4.instance.GetComponent<Camera>().transform.rotation;
			this.isKanseiBuild = false;
			if (this.selBlock != null)
			{
				this.selBlock.FinishBuilder();
			}
			// If the setting is on (default 1), pending notifications are cleared and one is
			// scheduled for each building still in progress with more than 180 s left, counted
			// from the last sync.
			if (PlayerPrefs.GetInt("GAME_SETTING_NOTIFY_KANSEI", 1) == 1)
			{
				NativeAPI.ClearNotify(-1);
				for (int j = 0; j < this.homeBuilds.Count; j++)
				{
					if (this.homeBuilds[j] != null && this.homeBuilds[j].userDat != null)
					{
						if (this.homeBuilds[j].userDat.state == 1)
						{
							int secondsLeft = this.homeBuilds[j].userDat.secondsToFinish - (int)(Time.time - DataMaster.instance.userData.time);
							if (secondsLeft > 180)
							{
								NativeAPI.SetNotify(DateTime.Now.AddSeconds((double)secondsLeft), CalendarUnit_X.Second, this.homeBuilds[j].data.name + LocalStrings.getText("NOTIFY_BUILD"), "Play", 1, null, false, 2);
							}
						}
					}
				}
			}
			if (this.selBlock.build.data.build_id == 30)
			{
				// For build_id 30, reaching level 5 or 9 reloads the "Menu" scene.
				if (this.selBlock.build.userDat.level + 1 == 5 || this.selBlock.build.userDat.level + 1 == 9)
				{
					MenuMain.inst.LoadLevel("Menu");
				}
			}
		}
		// The selected and moving blocks are cleared and re-dirted so LoadUserBuildings can place
		// fresh buildings from the new data.
		if (this.selBlock != null)
		{
			this.selBlock.ClearBuilding();
			this.selBlock.AddDirt(this.SceneNum);
		}
		if (this.moveBlock != null)
		{
			this.moveBlock.ClearBuilding();
			this.moveBlock.AddDirt(this.SceneNum);
			this.EndBuildMove();
		}
		if (this.OnFinishKansei != null)
		{
			this.OnFinishKansei();
		}
		this.ClearSelect();
		this.isRequesting = false;
		this.buildListShowing = false;
		// The order matters: buildings are reloaded before villagers are tested against the new
		// building boxes.
		this.LoadUserBuildings();
		this.MoveTrappedVillagers();
		this.Header.UpdateUser();
	}

	public int SceneNum = 1;

	protected List<KuniHomeBuild> homeBuilds;

	protected List<KuniGridBlock> blockGO;

	protected GameObject kuniGO;

	public GameObject builderbg;

	public shadowText builderText;

	public GameObject SetDefenseButton;

	public GameObject kuniM;

	protected float kuniMShowY;

	protected Vector3 kuniMshowV;

	protected Vector3 kuniMhideV;

	public exSprite barrier;

	protected Color bcolor;

	protected int builderIndex;

	/// <summary>
	/// The tapped block; null means nothing is selected, and Proc then removes any highlight.
	/// </summary>
	public KuniGridBlock selBlock;

	/// <summary>
	/// Lock on server requests, set before sending and cleared only in OnKanseiFinish.
	/// </summary>
	protected bool isRequesting;

	protected GameObject scene;

	protected GameObject blocks;

	public Action OnSelectEmptyBlock;

	public Action OnFinishKansei;

	public Action OnSelectBuildBlock;

	public Action OnSelectBuildUpgrade;

	public Action OnSelectBuildUpgradeOK;

	public Action OnSelectBuildFinish;

	protected float elap;

	protected bool menuIsUp;

	protected UIHeader Header;

	/// <summary>
	/// Length in seconds of the menu slide in either direction.
	/// </summary>
	protected float MENU_SHOW_TIME = 0.3f;

	protected GameObject hlBuildObj;

	protected GameObject hlOriggo;

	/// <summary>
	/// Material copies made for the highlight clone, owned here and destroyed in HighlightOff.
	/// </summary>
	protected List<Material> hlmat = new List<Material>();

	protected Color hlBuildCol = new Color(1f, 1f, 1f, 1f);

	protected List<VillagerController> villagers;

	protected List<AnimalController> animals;

	/// <summary>
	/// Slide direction: 1 shows the menu, -1 hides it, and 0 means no slide is running.
	/// </summary>
	protected int showDir;

	protected float menuShowT;

	/// <summary>
	/// Slot the menu was last built for; -1 means none yet.
	/// </summary>
	protected int menuSlot = -1;

	/// <summary>
	/// Lock shared by the menu slide and every dialog, so only one can be open at a time;
	/// CancelMenu, EndBuildMove and OnKanseiFinish release it.
	/// </summary>
	protected bool buildListShowing;

	protected collectDataObject collectData;

	protected collectDataObject collectAllData;

	protected bool isMovingBuild;

	protected GameObject MoveBuildUI;

	protected KuniGridBlock moveBlock;

	/// <summary>
	/// Set by finish and rush requests so OnKanseiFinish plays the level-up branch, then cleared
	/// there.
	/// </summary>
	protected bool isKanseiBuild;
}
