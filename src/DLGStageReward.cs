/*
 * Loads the player's stage-star reward list from the server when the popup opens, and lays it out
 * as scroll rows. Init adds GetRewards to OnOpen, and GetRewards sends a STAGE_REWARD request into
 * a fresh stageRewardDataObject. The request names its success handler only by the string
 * "RewardDataOK". That handler builds one row per entry and stamps rewards already cleared. It
 * also shows the total stars and how many more stars the nearest unreached reward needs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DLGStageReward : CommonPopup
{
	public xUIScroll rewScroll;

	private float showDelay;

	private bool isRequesting;

	private float oldScrollPos;

	private stageRewardDataObject stageRewardData;

	public shadowText total_v;

	public shadowText next_v;

	public DLGStageReward()
	{
	}

	public override void Init()
	{
		base.Init();
		// Delegate.Combine appends to OnOpen rather than replacing it, so handlers added by the
		// base class still run.
		this.OnOpen = (Action)Delegate.Combine(this.OnOpen, new Action(delegate()
		{
			this.GetRewards();
		}));
	}

	private void GetRewards()
	{
		memberRequestParam requestParam = new memberRequestParam();
		DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.STAGE_REWARD);
		request.SetParam(requestParam);
		// A new data object per request means RewardDataOK reads only this response's list and
		// total_stars.
		this.stageRewardData = new stageRewardDataObject();
		request.dataObject = this.stageRewardData;
		DataControl.inst.StartRequest(request, base.gameObject, "RewardDataOK", null, null, true);
	}

	private void RewardDataOK()
	{
		List<stageRewardDataItem> stageRewardList = this.stageRewardData.stageRewardList;
		this.rewScroll.ClearCanvasData();
		GameObject rowPrefab = (GameObject)Resources.Load("prefabs/util/reward_list_base");
		// Rows start at -85 and step down 145 each, so row i sits at -85 - 145*i; the third row
		// lands at -375.
		float rowY = -85f;
		int minGap = 0;
		for (int i = 0; i < stageRewardList.Count; i++)
		{
			GameObject row = UnityEngine.Object.Instantiate(rowPrefab);
			Transform desc = row.transform.Find("getbg/desc");
			Transform getDesc = row.transform.Find("getbg/getdesc");
			desc.GetComponent<shadowText>().SetText(string.Format(LocalStrings.getText("STAGE_STAR_COLLECT_MISSION"), stageRewardList[i].stars));
			getDesc.GetComponent<shadowText>().SetText(string.Format(LocalStrings.getText("STAGE_STAR_COLLECT_MISSION_DESC"), stageRewardList[i].reward_amt));
			Transform stamp = row.transform.Find("iconbg/stamp");
			if (DataManager.inst.stage_reward_clear >= stageRewardList[i].junban)
			{
				stamp.gameObject.SetActive(true);
			}
			else
			{
				stamp.gameObject.SetActive(false);
			}
			// minGap of 0 means no gap found yet, and it keeps the smallest positive gap. With
			// total 7 and rewards at 5, 10 and 15, the gaps are 3 and 8, so next shows 3. If every
			// reward is reached, next shows 0.
			if (stageRewardList[i].stars > this.stageRewardData.total_stars)
			{
				int gap = stageRewardList[i].stars - this.stageRewardData.total_stars;
				if (gap < minGap || minGap == 0)
				{
					minGap = gap;
				}
			}
			row.transform.parent = this.rewScroll.canvas.transform;
			row.transform.localPosition = new Vector3(0f, rowY, -5f);
			row.transform.localScale = Vector3.one;
			rowY -= 145f;
		}
		this.rewScroll.Calc();
		this.total_v.SetText(this.stageRewardData.total_stars.ToString());
		this.next_v.SetText(minGap.ToString());
	}
}
