/*
 * Keeps the menu header in step with the user's data and the current screen. UpdateUser copies
 * coins, crystals, lumber, rank, name and rings into the texts, swaps the profile and league icon
 * materials, sets the experience gauge and refreshes the presents, announce and gacha buttons.
 * mGold, mOre and mCrystal hold the last shown amounts. At -1 nothing has been shown yet, so the
 * first call writes the text directly and later changes run a short counting animation.
 * SetHeaderMode picks the visible parts, and Fade and UpdateHeader act by that mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIHeader : xUICanvas {
	public xUIButton title_back;
	public shadowText title_text;
	public shadowText T_coin;
	public shadowText T_crystal;
	public shadowText T_lumber;
	public shadowText T_name;
	public shadowText T_rank;
	public shadowText T_ring;

	public exSprite T_profIcon;
	public exSprite League_Icon;
	public shadowText MAX_coin;
	public shadowText MAX_lumber;
	public GameObject menubar;
	public exSpriteBorder menuheader_border;
	public GameObject profile_cont;
	public GameObject resource_conts;
	public GameObject[] Tabs;

	public exSprite gold_icon;
	public exSprite ore_icon;
	public exSprite crystal_icon;

	public exSpriteBorder gold_border;
	public exSpriteBorder ore_border;
	public exSpriteBorder crystal_border;
	public xUIGauge G_exp;

	private int mGold = -1;
	private int mOre = -1;
	private int mCrystal = -1;

	private int cur_mode = -1;

	public void UpdateUser(){
		if(T_coin != null){
			MAX_coin.SetText("MAX:"+DataManager.inst.max_coin_storage.ToString("N0"));
			if(mGold >= 0){
				// NumberEffect runs before mGold is updated, so the animation counts from the old
				// amount to the new one.
				if(mGold != DataManager.inst.coins)
					NumberEffect(0);
				mGold = (int)DataManager.inst.coins;
			}else{
				T_coin.SetText(DataManager.inst.coins.ToString("N0"));
				mGold = (int)DataManager.inst.coins;
			}
		}
		
		if(T_crystal != null){
			if(mCrystal >= 0){
				if(mCrystal != DataManager.inst.crystals)
					NumberEffect(2);
				mCrystal = (int)DataManager.inst.crystals;
			}else{
				T_crystal.SetText(DataManager.inst.crystals.ToString());
				mCrystal = (int)DataManager.inst.crystals;
			}
		}
		
		if(T_rank != null){
			T_rank.SetText(DataManager.inst.userRank.ToString());
		}

		if(T_lumber != null){
			MAX_lumber.SetText("MAX:"+DataManager.inst.max_lumber_storage.ToString("N0"));
			if(mOre >= 0){
				if(mOre != DataManager.inst.lumber)
					NumberEffect(1);
				mOre = (int)DataManager.inst.lumber;
			}else{
				T_lumber.SetText(DataManager.inst.lumber.ToString("N0"));
				mOre = (int)DataManager.inst.lumber;
			}
		}

		if(T_name != null){
			T_name.SetText(DataManager.inst.nickname);
		}
		
		if(T_ring != null){
			T_ring.SetText(DataManager.inst.rings.ToString());
		}

		if(T_profIcon != null){
			// The profile icon comes from the first member of the default party; for example,
			// cardID 12 loads ico_0000012.
			uint def = DataMaster.instance.userData.charData.partyData[DataMaster.instance.userData.charData.defaultParty][0];
			userCharData selected = DataMaster.instance.userData.charData.GetCharDataByUniqueID(def);

			if(selected != null){
				Material newMat = new Material(T_profIcon.GetComponent<Renderer>().sharedMaterial);
				Texture tex = DownloadManager.LoadTexture("images/monster/icon/ico_" + selected.cardID.ToString("D7"), 1, false);
				newMat.mainTexture = tex;
				T_profIcon.GetComponent<Renderer>().material = newMat;
			}
		}

		// A league below 0 leaves the league icon as it was.
		if(DataManager.inst.mp_league >= 0){
			Material newMat = new Material(League_Icon.GetComponent<Renderer>().sharedMaterial);
			Texture tex = DownloadManager.LoadTexture("images/league/lea_" + DataManager.inst.mp_league.ToString("D4"), 1, false);
			newMat.mainTexture = tex;
			League_Icon.GetComponent<Renderer>().material = newMat;
		}
		
		int chk = (int)DataManager.inst.exp;
		int rank = (int)DataManager.inst.userRank;

		int sum = 0;
		// The experience needed for each rank is 50 times the rank. sum reaches the total for this
		// rank, and lastrank is the total before it. Rank 3 gives 300 and 150, so the gauge spans
		// 150. With 200 exp it shows 50, and exp past the top is capped at 150.
		for(int i = 1; i <= rank; i++){
			sum += (i*50);
		}
		int lastrank = 0;
		for(int i = 1; i < rank; i++){
			lastrank += (i*50);
		}

		sum = sum - lastrank;
		chk = chk - lastrank;
		if(chk > sum)
			chk = sum;

		G_exp.SetMaxValue(sum);
		G_exp.InitValue(chk);

		MenuMain.inst.presents.Init();
		MenuMain.inst.announce.Init();
		MenuMain.inst.bgacha.Init();
	}

	public void VisitUser(profileDataObject profileData){
		if(T_name != null){
			T_name.SetText(profileData.nickname);
		}

		if(T_rank != null){
			T_rank.SetText(profileData.rank.ToString());
		}

		if(T_ring != null){
			T_ring.SetText(profileData.rings.ToString());
		}

		if(T_profIcon != null){
			Material newMat = new Material(T_profIcon.GetComponent<Renderer>().sharedMaterial);
			Texture tex = DownloadManager.LoadTexture("images/monster/icon/ico_" + profileData.char_ids[0].ToString("D7"), 1, false);
			newMat.mainTexture = tex;
			T_profIcon.GetComponent<Renderer>().material = newMat;
		}

		if(profileData.league >= 0){
			Material newMat = new Material(League_Icon.GetComponent<Renderer>().sharedMaterial);
			Texture tex = DownloadManager.LoadTexture("images/league/lea_" + profileData.league.ToString("D4"), 1, false);
			newMat.mainTexture = tex;
			League_Icon.GetComponent<Renderer>().material = newMat;
		}
	}

	/// <summary>
	/// When title_text exists and the mode is not 1, the title is cleared and the method returns
	/// before the back button is touched. Without title_text, the back button is always updated.
	/// </summary>
	public void UpdateHeader(string tname, bool showBack){
		if(title_text != null){
			if(cur_mode == 1){
				title_text.SetText(tname);
			}else{
				title_text.SetText(string.Empty);
				return;
			}
		}
		title_back.enabled = showBack;
		title_back.SetColor(showBack ? Color.white : Color.gray);
	}

	public void SetHeaderMode(int mode){
		// Nothing happens when the mode is unchanged. Values other than 0, 1 and 2 are stored but
		// change no objects.
		if(mode != cur_mode){
			cur_mode = mode;
			switch (cur_mode){
			case 0:
				//ホーム画面
				menubar.SetActive(false);
				profile_cont.SetActive(true);
				resource_conts.transform.localPosition = new Vector3(-70 + MenuMain.MarginAdd, 284, 0);
				MenuMain.inst.LeftMenu.SetActive(true);
				break;
			case 1:
				//パーティ選択画面タブ
				menubar.SetActive(true);
				profile_cont.SetActive(false);
				resource_conts.transform.localPosition = new Vector3(-240, 284, 0);
				MenuMain.inst.LeftMenu.SetActive(false);
				break;
			case 2:
				//ページング動作時
				menubar.SetActive(false);
				profile_cont.SetActive(false);
				MenuMain.inst.LeftMenu.SetActive(false);
				// Mode 2 keeps the resource panel active but moves it far off screen.
				resource_conts.transform.localPosition = new Vector3(-20040, 284, 0);
				break;
			}
		}
	}

	/// <summary>
	/// dir 1 fades in with alpha elap/tim, and any other dir fades out with 1 minus that; elap 0.15
	/// of tim 0.3 gives 0.5 either way. Mode 0 also fades the profile, footer and left menu, and
	/// mode 1 fades the menu bar. Every mode fades the resource panel.
	/// </summary>
	public void Fade(int dir, float elap, float tim){
		switch(cur_mode){
		case 0:
			if(dir == 1){
				xUtil.SetExAlpha(profile_cont, elap/tim);
				xUtil.SetExAlpha(MenuMain.inst.Footer.gameObject, elap/tim);
				xUtil.SetExAlpha(MenuMain.inst.LeftMenu, elap/tim);
			}else{
				xUtil.SetExAlpha(profile_cont, 1 - (elap/tim));
				xUtil.SetExAlpha(MenuMain.inst.Footer.gameObject, 1 - (elap/tim));
				xUtil.SetExAlpha(MenuMain.inst.LeftMenu, 1 - (elap/tim));
			}
			break;
		case 1:
			if(dir == 1){
				xUtil.SetExAlpha(menubar, elap/tim);
			}else{
				xUtil.SetExAlpha(menubar, 1 - (elap/tim));
			}
			break;
		}
		if(dir == 1){
			xUtil.SetExAlpha(resource_conts, elap/tim);
		}else{
			xUtil.SetExAlpha(resource_conts, 1 - (elap/tim));
		}
	}

	/// <summary>
	/// Picks the icon, border, tint and text for resource 0 (coin), 1 (ore) or 2 (crystal); crystal
	/// also plays a sound. Nothing runs when the matching icon is unset.
	/// </summary>
	private void NumberEffect(int x){
		switch(x){
		case 0://coin
			if(gold_icon != null){
				StartCoroutine(animateIconBorder(gold_icon, gold_border, Color.yellow, mGold, (int)DataManager.inst.coins, T_coin));
			}
			break;

		case 1://ore
			if(ore_icon != null){
				StartCoroutine(animateIconBorder(ore_icon, ore_border, new Color(40, 0, 255, 255), mOre, (int)DataManager.inst.lumber, T_lumber));
			}
			break;

		case 2://crystal
			if(crystal_icon != null){
				csound.SeReq(89);
				StartCoroutine(animateIconBorder(crystal_icon, crystal_border, new Color(0, 255, 255, 255), mCrystal, (int)DataManager.inst.crystals, T_crystal));
			}
			break;
		}
	}

	/// <summary>
	/// ttl grows by deltaTime/0.3 each wait, so the count from startnum to endNum lasts about 0.3
	/// s. Only a rise tints the border and bounces the icon. The end restores white, scale 1 and
	/// the exact final number.
	/// </summary>
	private IEnumerator animateIconBorder(exSprite icon, exSpriteBorder bord, Color col, int startnum, int endNum, shadowText txtObj){
		float ttl = 0;
		if(startnum < endNum){
			bord.color = col;
			bord.Commit();
		}
		while(ttl < 1.0f){
			yield return new WaitForSeconds(Time.deltaTime);
			txtObj.SetText(TweenFunc.linear(startnum, endNum, ttl).ToString("N0"));
			if(startnum < endNum){
				icon.transform.localScale = Vector3.one * TweenFunc.easeOutElastic(1.5f, 1.0f, ttl);
			}
			ttl += (Time.deltaTime / 0.3f);
		}
		bord.color = Color.white;
		bord.Commit();
		icon.transform.localScale = Vector3.one;
		txtObj.SetText(endNum.ToString("N0"));
	}
}
