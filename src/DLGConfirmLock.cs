/*
 * Confirmation popup showing one card's preview and stats, whose Cancel, OK and Info buttons close
 * it with ret 0, 1 and 2. StartChild binds the icon and the named stat labels but no button label.
 * SetIcon runs after binding, stores the card for InfoButton and fills the labels.
 */
using UnityEngine;

public class DLGConfirmLock : CommonPopup
{
	private exSpriteBorder icon;

	private shadowText DV_hp;

	private shadowText DV_attack;

	private shadowText DV_speed;

	private shadowText DV_lvl;

	private shadowText DV_defense;

	private shadowText DT_name;

	public shadowText buttonText;

	public string btnText = "ok";

	public bool locked;

	private CardManager card;

	public void Cancel()
	{
		ret = 0;
		Close(string.Empty);
	}

	public void OKButton()
	{
		ret = 1;
		Close(string.Empty);
	}

	public void InfoButton()
	{
		ret = 2;
		Close(string.Empty);
		// Close runs first, and the detail view opens only if SetIcon stored a card that has a
		// uicard.
		if (this.card != null && this.card.uicard != null)
		{
			this.card.uicard.OpenCardShousai();
		}
	}

	protected override void StartChild(Transform child)
	{
		base.StartChild(child);
		if (child.name == "icon")
		{
			this.icon = child.GetComponent<exSpriteBorder>();
		}
		else if (child.name == "DV_hp")
		{
			this.DV_hp = child.GetComponent<shadowText>();
		}
		else if (child.name == "DV_attack")
		{
			this.DV_attack = child.GetComponent<shadowText>();
		}
		else if (child.name == "DV_lvl")
		{
			this.DV_lvl = child.GetComponent<shadowText>();
		}
		else if (child.name == "DV_defense")
		{
			this.DV_defense = child.GetComponent<shadowText>();
		}
		else if (child.name == "DT_name")
		{
			this.DT_name = child.GetComponent<shadowText>();
		}
	}

	public void SetIcon(CardManager _card)
	{
		this.card = _card;
		CardManager cardManager = new CardManager();
		cardManager.Init(card.id, card.exp, card.level);
		cardManager.MakeAndShowCard(icon.gameObject, 1f, "card_base");
		cardManager.uicard.enabled = false;
		// HP is scaled by ucount(level) / 12 and cast to int, which truncates. For example, ucount
		// 9 on base HP 1000 gives 750.
		float num = (float)card.data.ucount(card.level) / 12f;
		DV_lvl.SetText(card.level.ToString());
		DV_hp.SetText(((int)((float)card.data.hp[card.level - 1] * num)).ToString());
		DV_attack.SetText(card.data.attack[card.level - 1].ToString());
		DV_defense.SetText(card.data.defense[card.level - 1].ToString());
		DT_name.SetText(card.data.name);
	}
}
