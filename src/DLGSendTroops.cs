/*
 * Picks a character from charScroll for sending troops. The result reaches OnClose through
 * FinishClose: 0 for Cancel, 1 for SelectOK, or the tapped card's uniqueID. While open, Proc
 * switches each card every 2 s between stamina after the send cost and current stamina.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGSendTroops : CommonPopup {
	
	public List<uint> sel;
	public int selectMax = 1;
	public int selectedChar=0;
	
	public UICharListScroll charScroll;
	
	public GameObject multiButtons;
	public GameObject closeButton;
	
	public override void FinishClose() {
		if(OnClose!=null) {
			OnClose(selectedChar);
		}
		Object.Destroy(gameObject);
	}
	
	/// <summary>
	/// UpdateStamina resets swDelay to 2, so the display switches every 2 seconds.
	/// </summary>
	public override void Proc() {
		base.Proc();
		swDelay-=Time.deltaTime;
		if(swDelay<=0) {
			UpdateStamina();
		}
	}
	int switchT = 0;
	float swDelay = 0;
	public void UpdateStamina() {
		List<CardManager> cards = charScroll.cards;
		
		for(int i=0;i<cards.Count;i++) {
			if( switchT == 0 ) {
				cards[i].uicard.ShowTakenStamina(cards[i].userData, DataMaster.instance.systemData.engunStaminaTake );
				// On the cost view, a card not over cost is enabled only if its stamina after the
				// send cost stays at or above 0.
				if ( !cards[i].uicard.isCostOver ) {
					cards[i].uicard.enabled = cards[i].uicard.stamina_bar.GetValue()>=0 ;
					cards[i].uicard.isDimmed = cards[i].uicard.stamina_bar.GetValue()<0 ;
				}
			} else {
				cards[i].uicard.ShowCurrentStamina(cards[i].userData);
			}
		}
		switchT = (switchT==0)?1:0;
		swDelay=2f;
	}
	
	public void Cancel() {
		selectedChar = 0;
		Close(string.Empty);
	}
	
	public void SelectOK() {
		selectedChar = 1;
		Close(string.Empty);
	}
	
	public override void Init () {
		// Created before base.Init.
		sel = new List<uint>();
		base.Init();
		if(charScroll!=null) {
			charScroll.OnTapIcon  = delegate(CardManager card) {
				selectedChar = (int)card.uniqueID;
				Close(string.Empty);
			};
		}
		switchT = 0;
		UpdateStamina();
	}
	
	/// <summary>
	/// Resets the using and cost flags on every card, then marks cards whose leadership exceeds
	/// maxcost. Cards whose data has hp[0] exactly 1.0 are also disabled and dimmed.
	/// </summary>
	public void FilterOutParty(int maxcost) {
		List<CardManager> cards = charScroll.cards;
		foreach(CardManager card in cards) {
			card.uicard.isUsing = false;
			card.uicard.isCostOver = false;
		}
		for(int i=0;i<cards.Count;i++) {
			if(cards[i].data!=null) {
				if(cards[i].data.leadership > maxcost) {
					cards[i].uicard.isCostOver = true;
				} else {
					cards[i].uicard.isCostOver = false;
				}
				
				if(cards[i].data.hp[0]==1.0f) {
					cards[i].uicard.enabled = false;
					cards[i].uicard.isDimmed = true;
				}
			}
		}
	}
}
