/*
 * Continue prompt that shows owned crystals (shoji) against the cost (take), and both must be set
 * before Init. With enough crystals, Continue sends a continue request and closes with ret 1 once
 * it succeeds. Otherwise it opens a shop-offer dialog, and when that closes with 2 this one closes
 * with ret 2 too. Quit closes with ret 0.
 */
using UnityEngine;

public class DLGContinue : CommonPopup
{
	public int take;

	public int shoji;

	public shadowText shojiCrystal;

	public shadowText takeCrystal;

	public override void Init()
	{
		base.Init();
		shojiCrystal.SetText(shoji.ToString());
		takeCrystal.SetText(take.ToString());
	}

	public void Continue()
	{
		// Equal amounts count as enough: shoji 25 and take 25 go straight to the request.
		if (shoji >= take)
		{
			RequestContinue();
			return;
		}
		CommonPopup popup = null;
		GameObject gameObject = Object.Instantiate(Resources.Load("gui/popup/DLGConfirmDeny")) as GameObject;
		if (gameObject != null)
		{
			gameObject.transform.parent = base.transform;
			popup = gameObject.GetComponent<CommonPopup>();
			if (popup != null)
			{
				popup.OnClose += delegate(int x)
				{
					if (x == 2)
					{
						ret = 2;
						Close(string.Empty);
					}
				};
				popup.SetMessage(LocalStrings.getText("NOT_ENOUGH_CRYSTAL_ASK_TO_SHOP"));
				popup.zPosition = -1700f;
			}
		}
	}

	public void Quit()
	{
		ret = 0;
		Close(string.Empty);
	}

	public void RequestContinue()
	{
		stageOpenParam stageOpenParam = new stageOpenParam();
		userStageDataObjectStage currentStage = GameCurrentData.GetCurrentStage();
		stageOpenParam.AreaID = 0;
		stageOpenParam.PartyID = 0;
		stageOpenParam.FriendID = 0;
		stageOpenParam.FriendMonsterID = 0;
		DataRequest dataRequest = null;
		// Event battles send the event id to EVENT_CONTINUE, and all other battles send the
		// current stage id to STAGE_CONTINUE.
		if (GameCurrentData.battle == BATTLE_TYPE.EVENT)
		{
			stageOpenParam.EventID = GameCurrentData.EventID;
			dataRequest = new DataRequest(DataRequest.REQUEST_NAME.EVENT_CONTINUE);
		}
		else
		{
			stageOpenParam.StageID = currentStage.id;
			dataRequest = new DataRequest(DataRequest.REQUEST_NAME.STAGE_CONTINUE);
		}
		dataRequest.SetParam(stageOpenParam);
		dataRequest.dataObject = DataMaster.instance.allDataReciever;
		DataControl.inst.StartRequest(dataRequest, base.gameObject, "OnRequestContinueOK", null, null, true);
	}

	public void OnRequestContinueOK()
	{
		ret = 1;
		Close(string.Empty);
	}
}
