using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Party editor: one canvas per party on a scroll, where tapping a slot picks, replaces or removes
/// a character (UIPartyCanvas.SetIcon). On leaving, the edited parties are written back to the
/// user data that the party select reads, and saved on the server.
/// </summary>
public class UIScreenParty : UIScreen
{
	public xUIScroll ScrollPartySelect;

	public UIPartyCanvas[] pCanvases;

	public override string GetTitleName()
	{
		return LocalStrings.getText("CORPS");
	}

	public override void Init()
	{
		base.Init();
		if (menuT == null) {
			return;
		}

		pCanvases = new UIPartyCanvas[DataManager.PARTY_MAX];

		float odist = ScrollPartySelect.tickSize;
		// The canvases sit one tick apart, starting half a tick in.
		float dist = odist / 2;

		ScrollPartySelect.ClearCanvasData();
		ScrollPartySelect.TickIsReverse = true;

		GameObject partyCanvasObj = Resources.Load("prefabs/util/party_base") as GameObject;
		for (int i = 0; i < DataManager.PARTY_MAX; i++)
		{
			GameObject newCanvasP = Object.Instantiate(partyCanvasObj) as GameObject;
			newCanvasP.transform.parent = ScrollPartySelect.canvas.transform;
			newCanvasP.transform.localScale = Vector3.one;
			newCanvasP.transform.localPosition = new Vector3(dist, -5, -2);

			Transform tPartyId = newCanvasP.transform.Find("title");
			if (tPartyId != null)
			{
				tPartyId.GetComponent<shadowText>().SetText(LocalStrings.getText("CORPS") + (i + 1));
			}

			pCanvases[i] = newCanvasP.GetComponent<UIPartyCanvas>();
			pCanvases[i].PartyIndex = i;
			pCanvases[i].IconScale = 1;
			pCanvases[i].settable = true;
			pCanvases[i].PartyChange = true;
			dist += odist;
		}

		ScrollPartySelect.Calc();
		ScrollPartySelect.SetTickIndex(DataMaster.instance.userData.charData.defaultParty, false);
	}

	public void ScrollParty(string dir)
	{
		if (!ScrollPartySelect.isScrollIdle())
		{
			return;
		}

		int newp = ScrollPartySelect.GetTickIndex() + int.Parse(dir);
		if (newp >= 0 && newp < DataManager.PARTY_MAX)
		{
			ScrollPartySelect.SetTickIndex(newp, true);
		}
	}

	public override void Proc()
	{
		base.Proc();
	}

	protected override void OnDestroy()
	{
		SaveParties();
		base.OnDestroy();
	}

	/// <summary>
	/// Each party's list is refilled in slot order; empty slots are left out. A canvas with no card
	/// at all is skipped: it has not been filled yet, and slot 0 cannot be emptied by the player.
	/// The lists are kept, since the user data parser clears and refills the same lists. When a
	/// party changed, all parties go to the server (USER), whose answer refreshes the user data.
	/// </summary>
	void SaveParties()
	{
		if (pCanvases == null) {
			return;
		}
		userCharDataObject charData = DataMaster.instance.userData.charData;
		List<uint>[] parties = charData.partyData;
		bool changed = false;
		for (int i = 0; i < pCanvases.Length && i < parties.Length; i++)
		{
			// The canvases may already be destroyed with the screen; their card lists still hold.
			if (ReferenceEquals(pCanvases[i], null)) {
				continue;
			}
			List<uint> ids = new List<uint>();
			CardManager[] cs = pCanvases[i].cards;
			for (int j = 0; j < cs.Length; j++)
			{
				if (cs[j] != null && cs[j].id > 0) {
					ids.Add(cs[j].uniqueID);
				}
			}
			if (ids.Count > 0 && !SameParty(parties[i], ids)) {
				parties[i].Clear();
				parties[i].AddRange(ids);
				changed = true;
			}
		}
		if (!changed) {
			return;
		}

		partyRequestParam param = new partyRequestParam();
		param.defaultParty = charData.defaultParty;
		param.partyIds = new int[parties.Length][];
		for (int i = 0; i < parties.Length; i++)
		{
			param.partyIds[i] = new int[parties[i].Count];
			for (int j = 0; j < parties[i].Count; j++)
			{
				param.partyIds[i][j] = (int)parties[i][j];
			}
		}

		DataRequest req = new DataRequest(DataRequest.REQUEST_NAME.USER);
		req.SetParam(param);
		req.isQuiet = true;
		req.dataObject = DataMaster.instance.userData;
		// The screen is gone by the time the answer comes, so nothing is called back.
		DataControl.inst.StartRequest(req, null, null);
	}

	bool SameParty(List<uint> a, List<uint> b)
	{
		if (a.Count != b.Count) {
			return false;
		}
		for (int i = 0; i < a.Count; i++)
		{
			if (a[i] != b[i]) {
				return false;
			}
		}
		return true;
	}
}
