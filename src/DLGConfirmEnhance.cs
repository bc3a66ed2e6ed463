/*
 * Confirmation popup that previews one card with its level, HP, attack, defense and name. Cancel
 * closes with ret 0, OK with 1 and Info with 2. StartChild binds the named child widgets first,
 * and SetIcon fills them afterwards, so calling SetIcon earlier meets null fields.
 */
using UnityEngine;

public class DLGConfirmEnhance : CommonPopup
{
	private exSpriteBorder icon;

	private shadowText DV_hp;

	private shadowText DV_attack;

	private shadowText DV_speed;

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
	/// Children are matched by exact object name. The OK label copies btnText here, so btnText must
	/// be set before the children start.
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
		// The preview is a separate CardManager whose uicard is disabled.
		CardManager cardManager = new CardManager();
		cardManager.Init(card.id, card.exp, card.level);
		cardManager.MakeAndShowCard(icon.gameObject, 1f, "card_base");
		cardManager.uicard.enabled = false;
		// Only HP is scaled, by ucount(level) / 12, and then truncated. For example, ucount 6 and
		// base HP 801 give 400.5, shown as 400.
		float num = (float)card.data.ucount(card.level) / 12f;
		DV_lvl.SetText(card.level.ToString());
		DV_hp.SetText(((int)((float)card.data.hp[card.level - 1] * num)).ToString());
		DV_attack.SetText(card.data.attack[card.level - 1].ToString());
		DV_defense.SetText(card.data.defense[card.level - 1].ToString());
		DT_name.SetText(card.data.name);
	}
}
