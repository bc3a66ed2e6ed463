/*
 * Weekly ranking summary popup. Init blanks every text, hides both gift sprites and sends one
 * WEEKLY_DETAIL request. RewardDetailOK fills the conditions, the week range and the current and
 * last ranks for player and guild. For each last rank above zero it starts LoadTexFromURL to show
 * that gift's image.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DLGWeeklyStart : CommonPopup 
{
	public shadowText weekRange;
	weeklyRewardData weeklyData;
	bool isRequesting;
	public shadowText playerText;
	public shadowText guildText;

	public shadowText selfNow;
	public shadowText guildNow;
	public shadowText selfLast;
	public shadowText guildLast;

	public exSprite lastPlayerGift;
	public exSprite lastGuildGift;
	public shadowText lastPlayerGiftDesc;
	public shadowText lastGuildGiftDesc;

	public override void Init() 
	{
		playerText.SetText (string.Empty);
		guildText.SetText (string.Empty);
		weekRange.SetText(string.Empty);
		selfNow.SetText(string.Empty);
		guildNow.SetText(string.Empty);
		selfLast.SetText(string.Empty);
		guildLast.SetText(string.Empty);
		lastPlayerGiftDesc.SetText (string.Empty);
		lastGuildGiftDesc.SetText (string.Empty);
		lastGuildGift.gameObject.SetActive (false);
		lastPlayerGift.gameObject.SetActive (false);

		GetDetails ();
		localizing ();
	}

	void GetDetails() {
		// isRequesting is never cleared in this class, so each instance requests at most once.
		if (isRequesting) return;
		isRequesting = true;
		memberRequestParam wrParam = new memberRequestParam();			
		DataRequest request=new DataRequest (DataRequest.REQUEST_NAME.WEEKLY_DETAIL);
		request.SetParam (wrParam);
		weeklyData = new weeklyRewardData();
		request.dataObject = weeklyData;
		DataControl.inst.StartRequest (request, gameObject, "RewardDetailOK", null, null, true);
	}
	void RewardDetailOK(string v) {
		playerText.SetText (weeklyData.playercond);
		guildText.SetText (weeklyData.guildcond);
		weekRange.SetText (weeklyData.weekfrom + "~" + weeklyData.weekto);

		if(weeklyData.nowSelfRank > 0){
			// A rank above zero gets "位" appended when LANG is 0 and is shown as a bare number
			// otherwise: rank 5 becomes "5位" or "5". A rank of zero or less shows "N/A".
			string temp = ((int)LocalStrings.LANG == 0) ? weeklyData.nowSelfRank + "位" : weeklyData.nowSelfRank.ToString(); 
			selfNow.SetText (temp);
		}else{
			selfNow.SetText ("N/A");
		}
		if(weeklyData.lastSelfRank > 0){
			string temp = ((int)LocalStrings.LANG == 0) ? weeklyData.lastSelfRank + "位" : weeklyData.lastSelfRank.ToString(); 
			selfLast.SetText (temp);
			lastPlayerGiftDesc.SetText(weeklyData.lastPlayerGiftDesc);
			// The delays of 0.1 s here and 0.5 s for the guild gift space out the two downloads.
			StartCoroutine (LoadTexFromURL(weeklyData.lastPlayerGift,lastPlayerGift.gameObject,0.1f));
		}else{
			selfLast.SetText ("N/A");
			lastPlayerGift.gameObject.SetActive (false);
		}	

		if(weeklyData.nowGuildRank > 0){
			string temp = ((int)LocalStrings.LANG == 0) ? weeklyData.nowGuildRank + "位" : weeklyData.nowGuildRank.ToString(); 
			guildNow.SetText (temp);
		}else{
			guildNow.SetText ("N/A");
		}		
		if(weeklyData.lastGuildRank > 0){
			string temp = ((int)LocalStrings.LANG == 0) ? weeklyData.lastGuildRank + "位" : weeklyData.lastGuildRank.ToString(); 
			guildLast.SetText (temp);
			lastGuildGiftDesc.SetText(weeklyData.lastGuildGiftDesc);
			StartCoroutine (LoadTexFromURL(weeklyData.lastGuildGift,lastGuildGift.gameObject,0.5f));
		}else{
			guildLast.SetText ("N/A");
			lastGuildGift.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Waits del seconds, downloads server_base plus url, and only on success gives the object a
	/// material copy with the texture and activates it, so a failed download leaves the sprite
	/// hidden.
	/// </summary>
	public static IEnumerator LoadTexFromURL(string url,GameObject go,float del) {
		yield return new WaitForSeconds(del);
		WWW www=new WWW(DataControl.server_base + url);
		yield return www;
		if (www.error == null && www.texture != null) { 
			Material m=new Material(go.GetComponent<Renderer>().sharedMaterial);
			m.mainTexture=www.texture;			
			go.GetComponent<Renderer>().material=m;	
			go.SetActive(true);
		}
	}
}
