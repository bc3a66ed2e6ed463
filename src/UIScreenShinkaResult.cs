/*
 * Shows the evolved character's stats and artwork after an evolution. Init reads
 * DataMaster.instance.shinkaData, builds a card from the evolved id and level, and fills in the
 * stat texts. It also creates separate materials for the portrait, element background, element
 * icon, race icon and border, and centres the rarity stars. StartChild links the text and sprite
 * fields by child name, and the base_pic child supplies the sprites. Finish sets the character
 * selection mode to ENHANCE and loads ScreenMonster.
 */
using UnityEngine;

public class UIScreenShinkaResult : UIScreen {
    CardManager card;

    public override string GetTitleName() {
		return LocalStrings.getText("EVOLUTION");
	}

    exSprite base_pic;

	public override void Init() {
		base.Init();
		name = LocalStrings.getText("EVOLUTION");

		// When menuT is null, none of the card setup below runs.
		if (menuT != null) {
		
		card = new CardManager();


		shinkaDataObject sdat = DataMaster.instance.shinkaData;
		card.Init(sdat.shinka_char_id, 0, sdat.shinka_char_level);
			charCardDataObject charDat = DataMaster.instance.charData.GetCardDataByID(sdat.shinka_char_id);
			// HP is scaled by ucount(1)/12 and truncated to an int. For example, a ucount of 6
			// gives 0.5, so HP 1000 is shown as 500. Attack, defense and speed are shown at their
			// base values.
			float upRate = charDat.ucount(1) / 12.0f;


			V_level.SetText(sdat.shinka_char_level.ToString());
			V_hp.SetText(((int)(charDat.hp [0] * upRate)).ToString());
			V_attack.SetText(charDat.attack [0].ToString());
			V_defense.SetText(charDat.defense [0].ToString());
			V_speed.SetText(charDat.speed [0].ToString());
			V_name.SetText(charDat.name);

		// A new material is created for each renderer so that setting its texture leaves the
		// shared material unchanged.
		Material newMat = new Material(charBigImage.gameObject.GetComponent<Renderer>().sharedMaterial);
		newMat.mainTexture = DownloadManager.LoadTexture("images/monster/detail/pic_" + card.id.ToString("D7"));
		charBigImage.gameObject.GetComponent<Renderer>().material = newMat;

			int elemid = charDat.element;
			elementDataObject elemObj = DataMaster.instance.systemData.GetElementDataByID(elemid);
			Material newMat2 = new Material(bgimage.GetComponent<Renderer>().sharedMaterial);
			newMat2.mainTexture = DownloadManager.LoadTexture("images/elembg/element_bg_" + elemObj.element_id);
			bgimage.GetComponent<Renderer>().material = newMat2;

			Material newMat3 = new Material(element_icon.GetComponent<Renderer>().sharedMaterial);
			newMat3.mainTexture = DownloadManager.LoadTexture("images/element/elem_" + elemObj.element_id);
			element_icon.GetComponent<Renderer>().material = newMat3;


			Material newMat4 = new Material(race_icon.GetComponent<Renderer>().sharedMaterial);
			newMat4.mainTexture = DownloadManager.LoadTexture("images/race/race_" + charDat.race);
			race_icon.GetComponent<Renderer>().material = newMat4;


			Material newMat5 = new Material(card_border.GetComponent<Renderer>().sharedMaterial);
			newMat5.mainTexture = DownloadManager.LoadTexture("images/elembg/element_bd_" + elemObj.element_id);
			card_border.GetComponent<Renderer>().material = newMat5;
			rarityDataObject rdat = DataMaster.instance.systemData.GetRarityObjectByID(charDat.rarity);

			// The default of 1 only holds if rdesc parses; a failed parse sets stars to 0, so no
			// star is positioned.
			int stars = 1;
			int.TryParse(rdat.rdesc, out stars);

			float posBaseX = 0;

			// Stars are centred with 50 units between them. With 4 stars the base is -75, giving
			// -75, -25, 25 and 75. With 3 stars the base is -50, giving -50, 0 and 50.
			if (stars > 1) {
				if (stars % 2 == 0) {
					posBaseX = -((stars / 2) * 50) + 25;
				} else {
					posBaseX = -((stars - 1) / 2 * 50);
				}
			}

			for (int i = 0; i < stars; i++) {
				rarity_stars [i].transform.localPosition = new Vector3(posBaseX + i * 50, 0, -75);
				}
			// Stars beyond the rarity count are hidden. rarity_stars must have at least as many
			// entries as stars.
			for (int i = stars; i < rarity_stars.Length; i++) {
				rarity_stars [i].gameObject.SetActive(false);

			}

		}

	}

    shadowText V_hp;
    shadowText V_attack;
    shadowText V_defense;
    shadowText V_level;
    shadowText V_speed;
    shadowText V_name;
	exSprite charBigImage;

    exSprite element_icon;
    exSprite race_icon;
    exSprite card_border;
	GameObject bgimage;
	public exSprite[] rarity_stars;

	int selEvolve;

	protected override void StartChild(Transform child) {
		base.StartChild(child);
		if (child.name == "V_hp") {
			V_hp = child.GetComponent<shadowText>();
		} else if (child.name == "V_attack") {
			V_attack = child.GetComponent<shadowText>();
		} else if (child.name == "V_defense") {
			V_defense = child.GetComponent<shadowText>();

		} else if (child.name == "base_pic") {
			// The background renderer is the base_pic object itself; the portrait, icons and
			// border are its named children.
			bgimage = child.gameObject;
			charBigImage = child.Find("charBigImage").GetComponent<exSprite>();

			element_icon = child.Find("element_icon").GetComponent<exSprite>();
			race_icon = child.Find("race_icon").GetComponent<exSprite>();
			card_border = child.Find("card_border").GetComponent<exSprite>();

		} else if (child.name == "V_level") {
			V_level = child.GetComponent<shadowText>();
		} else if (child.name == "V_speed") {
			V_speed = child.GetComponent<shadowText>();
		} else if (child.name == "V_name") {
			V_name = child.GetComponent<shadowText>();
		}
	}

	public void Finish(string b) {
		main.selCharMode =SELECT_CHAR_MODE.ENHANCE;
		main.LoadScreen("ScreenMonster");
	}


}
