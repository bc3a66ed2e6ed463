/*
 * Popup asking the player to confirm with one card on show. Its buttons leave ret at 0 for Cancel,
 * 1 for OK and 2 for Info, and Info also opens that card's detail view through its uicard when one
 * exists. StartChild binds the widgets by child name, and they must be bound before SetIcon writes
 * to them.
 */
using UnityEngine;

public class DLGConfirmEvolve : CommonPopup
{
	private exSpriteBorder icon;

	private shadowText DV_hp;

	private shadowText DV_attack;

	private shadowText DV_lvl;

	private shadowText DV_defense;

	private shadowText DT_name;

	private exSpriteFont okButtonText;

	private CardManager card;

	public string btnText = "ok";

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
		if (this.card != null && this.card.uicard != null)
		{
			this.card.uicard.OpenCardShousai();
		}
	}

	/// <summary>
	/// Each case matches one exact child name. okButtonText takes whatever btnText holds at this
	/// moment.
	/// </summary>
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
		else if (child.name == "okButtonText")
		{
			this.okButtonText = child.GetComponent<exSpriteFont>();
			this.okButtonText.text = this.btnText;
		}
	}

	public void SetIcon(CardManager _card)
	{
		this.card = _card;
		CardManager cardManager = new CardManager();
		cardManager.Init(card.id, card.exp, card.level);
		cardManager.MakeAndShowCard(icon.gameObject, 1f, "card_base");
		cardManager.uicard.enabled = false;
		// Stat arrays are read at level - 1, so level 1 maps to index 0. Only HP is multiplied by
		// ucount(level) / 12; for example, ucount 12 leaves it unchanged.
		float num = (float)card.data.ucount(card.level) / 12f;
		DV_lvl.SetText(card.level.ToString());
		DV_hp.SetText(((int)((float)card.data.hp[card.level - 1] * num)).ToString());
		DV_attack.SetText(card.data.attack[card.level - 1].ToString());
		DV_defense.SetText(card.data.defense[card.level - 1].ToString());
		DT_name.SetText(card.data.name);
	}
}
