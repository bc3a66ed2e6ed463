/*
 * Shows the player's guild war history in a scrolling popup. Init hides the empty-history marker
 * and sends a history request for the user's current guild. The request fills the guildWars
 * object, and the callback builds one row per war: both guild names, symbols and star counts, how
 * long ago the war ended, and the result seen from the player's guild. Each row's detail button
 * closes the popup and opens the guild war screen for that war.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGGuildWarHistory : CommonPopup
{
	public xUIScroll HistoryList;
	private guildWarHistoryDataObject guildWars;
	private bool isRequesting = false;
	public GameObject no_hist;

	public override void Init()
	{
		base.Init();

		no_hist.gameObject.SetActive (false);

		ShowWars();
	}

	private void ShowWars()
	{
		guildRequestParam param = new guildRequestParam();
		// A new data object is made for every request; the request writes into it, and
		// OnGetHistoryData reads warHistory from this same field.
		guildWars = new guildWarHistoryDataObject ();
		param.guild_id = DataMaster.instance.userData.guildData.guild_id;
		
		DataRequest request = new DataRequest(DataRequest.REQUEST_NAME.GET_GWAR_HISTORY);
		request.SetParam(param);
		request.dataObject = guildWars;
		
		// The callback is found by its method name on this GameObject, so renaming
		// OnGetHistoryData without changing this string stops the list from ever being built.
		DataControl.inst.StartRequest(request, gameObject, "OnGetHistoryData");
	}

	private void OnGetHistoryData()
	{
		HistoryList.ClearCanvasData ();
		
		// The first row sits at -80 and each later row is 150 lower, so the third row sits at
		// -380.
		float y = -80f;

		List<guildWarHistoryDataItem> item = guildWars.warHistory;
		
		no_hist.gameObject.SetActive (false);

		if (item == null || item.Count == 0) {
			no_hist.gameObject.SetActive (true);
			return;
		}
				
		GameObject GuildHist = Resources.Load("prefabs/util/war_hist_base") as GameObject;

		int myguildid = DataMaster.instance.userData.guildData.guild_id;

		// The loop runs backwards, so the last entry in the list is drawn at the top.
		for (int i = item.Count-1; i>=0 ; i--) {
			GameObject HistItem = Instantiate(GuildHist) as GameObject;
			HistItem.transform.parent = HistoryList.canvas.transform;
			HistItem.transform.localScale = Vector3.one;
			HistItem.transform.localPosition = new Vector3(0,y,-3);
			
			Transform team_a = HistItem.transform.Find("guild_a/guild");
			Transform team_a_symbol = HistItem.transform.Find("guild_a/guildsymbol");
			Transform team_a_star = HistItem.transform.Find("guild_a/stars");
			
			Transform team_b = HistItem.transform.Find("guild_b/guild");
			Transform team_b_symbol = HistItem.transform.Find("guild_b/guildsymbol");
			Transform team_b_star = HistItem.transform.Find("guild_b/stars");
			
			Transform result = HistItem.transform.Find("result");
			Transform date = HistItem.transform.Find("date");
			
			Transform details = HistItem.transform.Find("detail_button");

			team_a.GetComponent<shadowText>().SetText(item[i].guild_a.gname);
			exSprite texa = team_a_symbol.GetComponent<exSprite>();
			// The shared material is copied so that setting this row's guild symbol texture does
			// not change the symbol on every other row that uses it.
			Material mata = new Material (texa.gameObject.GetComponent<Renderer>().sharedMaterial);
			mata.mainTexture = DownloadManager.LoadTexture("images/guild/guild_"+ item[i].guild_a.gsymbol, 1, false);
			team_a_symbol.GetComponent<Renderer>().material = mata;
			team_a_star.GetComponent<shadowText>().SetText(item[i].stars_a.ToString());
			
			team_b.GetComponent<shadowText>().SetText(item[i].guild_b.gname);
			exSprite texb = team_b_symbol.GetComponent<exSprite>();
			Material matb = new Material (texb.gameObject.GetComponent<Renderer>().sharedMaterial);
			matb.mainTexture = DownloadManager.LoadTexture("images/guild/guild_"+ item[i].guild_b.gsymbol, 1, false);
			team_b_symbol.GetComponent<Renderer>().material = matb;
			team_b_star.GetComponent<shadowText>().SetText(item[i].stars_b.ToString());

			xUIButton button = details.GetComponent<xUIButton>();
			if (button != null) {
				// The id is copied into a local first: a delegate that read item[i] would see the
				// loop variable after the loop ends (-1), not this row's value.
				int warid = item[i].guild_war_id;
				button.doOnTap = delegate(int obj) {
					ShowWarDetail(warid);
				};
			}

			date.GetComponent<shadowText>().SetText(xUtil.GetTimeRemainString2((float)item[i].fromendseconds, true)+LocalStrings.getText("WAR_HIST_AGO"));
			
			// A result of 1 means guild_a won and 2 means guild_b won; any other value shows as a
			// tie. For example, if the player's guild is guild_b and the result is 2, the row
			// shows a win.
			if (item[i].guild_a.guild_id == myguildid){
				if (item[i].result == 1) {
					result.GetComponent<shadowText>().SetText(LocalStrings.getText("WAR_HIST_WIN"));
				} else if (item[i].result == 2) {
					result.GetComponent<shadowText>().SetText(LocalStrings.getText("WAR_HIST_LOSE"));
				} else {
					result.GetComponent<shadowText>().SetText(LocalStrings.getText("WAR_HIST_TIE"));
				}
			} else if (item[i].guild_b.guild_id == myguildid) {
				if (item[i].result == 2) {
					result.GetComponent<shadowText>().SetText(LocalStrings.getText("WAR_HIST_WIN"));
				} else if (item[i].result == 1) {
					result.GetComponent<shadowText>().SetText(LocalStrings.getText("WAR_HIST_LOSE"));
				} else {
					result.GetComponent<shadowText>().SetText(LocalStrings.getText("WAR_HIST_TIE"));
				}
			} else {
				//user never been in guild
				result.gameObject.SetActive (false);
			}

			y-=150;
		}

		// Calc runs after all rows are added, so the scroll range covers every row.
		HistoryList.Calc ();
	}

	private void ShowWarDetail(int warid)
	{
		// The war id is stored on MenuMain before the guild war screen loads, and then this popup
		// closes.
		MenuMain.inst.WarHistoryStageId = warid;
		MenuMain.inst.LoadScreen ("ScreenGuildWar");
		Close (string.Empty);
	}
}
