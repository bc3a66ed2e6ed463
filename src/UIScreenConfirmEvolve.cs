/*
 * Shows an evolution confirmation screen that compares the selected card's current stats with
 * those of its evolved form, lists up to five required materials against the player's owned
 * counts, and shows the coin cost. StartChild binds the named child text and icon objects that
 * Init later fills in. Init also settles canEvolve: it is set true only when an evolution target
 * exists, and it is then cleared by any short material, too few coins, or a card below max level.
 * StartEvolve either sends the evolve request, whose reply arrives in OnEvolveOK, or explains in a
 * popup why evolving is blocked. EvoList keeps at most one material list dialog open at a time.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIScreenConfirmEvolve : UIScreen
{
	private CardManager card;

	private CardManager ev_card;
	private GameObject base_icon;

	private shadowText V_hp;

	private shadowText V_attack;

	private shadowText V_defense;

	private shadowText V_level;

	private shadowText V_name;

	private shadowText V_cost;

	private GameObject E_base_icon;

	private shadowText E_V_hp;

	private shadowText E_V_attack;

	private shadowText E_V_defense;

	private shadowText E_V_level;

	private shadowText E_V_name;

	private shadowText E_V_cost;

	private shadowText DV_coinneed;

	public exSprite[] slots;

	public shadowText[] slotnum;

	public GameObject SozaiRequire;

	public GameObject EvolveMonsterBG;

	public GameObject CantEvolve;

	public GameObject EvolveButton;

	/// <summary>
	/// Set by Init and read by StartEvolve to choose between sending the request and showing an
	/// error.
	/// </summary>
	private bool canEvolve;

	private bool isMaxLevel;

	/// <summary>
	/// Index into card.data.evolve for the evolution path that is shown and requested; Init and
	/// StartEvolve both read the same entry.
	/// </summary>
	private int selEvolve;

	/// <summary>
	/// Coin price taken from the rarity table, or 99999999 when the rarity has no entry.
	/// </summary>
	private int cost;

	/// <summary>
	/// Non-null while the material list dialog is open; EvoList uses it to avoid opening a second
	/// one.
	/// </summary>
	private GameObject evolistdlg;

	public override string GetTitleName()
	{
		return LocalStrings.getText("EVOLUTION");
	}

	public override void Init()
	{
		base.Init();
		name = LocalStrings.getText("EVOLUTION");
		// Everything below needs the menu; without it the screen keeps its defaults and canEvolve
		// stays false.
		if (menuT != null)
		{
			card = new CardManager();
			card.InitWithUniqueID(main.selectedEvolveCharUniqueID);
			card.MakeAndShowCard(base_icon, 1f, "card_base");
			card.uicard.showGauge = false;
			// HP shown is the level's HP scaled by ucount(level)/12; for example, a value of 6
			// halves it, so 1000 HP shows as 500. Attack and defense are shown unscaled.
			float hpScale = card.data.ucount(card.level) / 12f;
			V_level.SetText(card.level.ToString());
			// Stat arrays are indexed by level minus one, so level 1 reads element 0.
			V_hp.SetText(((int)(card.data.hp[card.level - 1] * hpScale)).ToString());
			V_attack.SetText(card.data.attack[card.level - 1].ToString());
			V_defense.SetText(card.data.defense[card.level - 1].ToString());
			V_name.SetText(card.data.name);
			V_cost.SetText(card.data.leadership.ToString());
			isMaxLevel = card.isMaxLevel;
			canEvolve = false;
			// Evolution is offered only when the card has at least one evolution entry and the
			// selected one names a positive target id; otherwise the target panel, material list
			// and evolve button are hidden.
			if (card.data.evolve != null && card.data.evolve.Count > 0 && card.data.evolve[selEvolve].evolve_targetid > 0)
			{
				ev_card = new CardManager();
				// The preview is built at level 1, so index 0 of its stat arrays is used below.
				ev_card.Init(card.data.evolve[selEvolve].evolve_targetid, 1, 1);
				ev_card.MakeAndShowCard(E_base_icon, 1f, "card_base");
				float evHpScale = ev_card.data.ucount(ev_card.level) / 12f;
				E_V_level.SetText(ev_card.level.ToString());
				E_V_hp.SetText(((int)(ev_card.data.hp[0] * evHpScale)).ToString());
				E_V_attack.SetText(ev_card.data.attack[0].ToString());
				E_V_defense.SetText(ev_card.data.defense[0].ToString());
				E_V_name.SetText(ev_card.data.name);
				E_V_cost.SetText(ev_card.data.leadership.ToString());
				// Set true here and then cleared by any check below that fails, so the later
				// checks can only forbid evolving.
				canEvolve = true;
				// There are five fixed material slots; a slot is used only when both its id and
				// its required count are positive, and otherwise it is hidden.
				for (int i = 0; i < 5; i++)
				{
					if (card.data.evolve[selEvolve].evolve_ids[i] > 0 && card.data.evolve[selEvolve].evolve_num[i] > 0)
					{
						Texture2D texture2D = (Texture2D)DownloadManager.LoadTexture("images/monster/evosozai/evo_" + card.data.evolve[selEvolve].evolve_ids[i].ToString("D4"), 1, false);
						if (texture2D != null)
						{
							// Copies the shared material before swapping the texture, so other
							// renderers using that material keep their texture.
							Material material = new Material(slots[i].gameObject.GetComponent<Renderer>().sharedMaterial);
							material.mainTexture = texture2D;
							slots[i].gameObject.GetComponent<Renderer>().material = material;
						}
						int owned = CountEvoSozai(card.data.evolve[selEvolve].evolve_ids[i]);
						// Owned counts are capped in the label: owning 7 of 3 shows [3/3] in
						// white, while owning 1 of 3 shows [1/3] in grey and blocks evolving.
						if (owned >= card.data.evolve[selEvolve].evolve_num[i])
						{
							slotnum[i].SetText("[" + card.data.evolve[selEvolve].evolve_num[i] + "/" + card.data.evolve[selEvolve].evolve_num[i] + "]");
							slotnum[i].SetColor(Color.white, Color.black);
						}
						else
						{
							slotnum[i].SetText("[" + owned + "/" + card.data.evolve[selEvolve].evolve_num[i] + "]");
							slotnum[i].SetColor(new Color(0.85f, 0.85f, 0.85f), Color.black);
							canEvolve = false;
						}
					}
					else
					{
						slots[i].gameObject.SetActive(false);
					}
				}
				CantEvolve.SetActive(false);
			}
			else
			{
				SozaiRequire.SetActive(false);
				EvolveMonsterBG.SetActive(false);
				EvolveButton.SetActive(false);
			}
			rarityDataObject rarityObjectByID = DataMaster.instance.systemData.GetRarityObjectByID(card.data.rarity);
			int result = 1;
			// If rdesc does not parse, TryParse sets result to 0, which gives index -1 and the
			// fallback cost.
			int.TryParse(rarityObjectByID.rdesc, out result);
			int rarityIndex = result - 1;
			if (rarityIndex >= 0 && rarityIndex < DataMaster.instance.systemData.evolveCostPerRarity.Length)
			{
				cost = DataMaster.instance.systemData.evolveCostPerRarity[result - 1];
			}
			else
			{
				// A fallback price this high fails the coin check below for any balance under it.
				cost = 99999999;
			}
			// Too few coins blocks evolving, but the cost is still displayed.
			if ((long)cost > (long)DataManager.inst.coins)
			{
				canEvolve = false;
			}
			DV_coinneed.SetText(cost.ToString());
			// Only cards at max level may evolve.
			if (!isMaxLevel)
			{
				canEvolve = false;
			}
		}
	}

	/// <summary>
	/// Sums the counts over every inventory entry with the given id, so duplicate entries add up;
	/// returns 0 when none match.
	/// </summary>
	public int CountEvoSozai(int evosozai_id)
	{
		List<userEvoData> evosozai = DataMaster.instance.userData.evosozai;
		int total = 0;
		for (int i = 0; i < evosozai.Count; i++)
		{
			if (evosozai_id == evosozai[i].evosozai_id)
			{
				total += evosozai[i].count;
			}
		}
		return total;
	}

	/// <summary>
	/// Binds child objects by exact name as they are started; names that match nothing are ignored.
	/// Init dereferences these fields, so each named child must exist and be bound before Init
	/// runs.
	/// </summary>
	protected override void StartChild(Transform child)
	{
		base.StartChild(child);
		if (child.name == "DV_HP")
		{
			V_hp = child.GetComponent<shadowText>();
		}
		else if (child.name == "DV_attack")
		{
			V_attack = child.GetComponent<shadowText>();
		}
		else if (child.name == "DV_defense")
		{
			V_defense = child.GetComponent<shadowText>();
		}
		else if (child.name == "base_icon")
		{
			base_icon = child.gameObject;
		}
		else if (child.name == "DV_lvl")
		{
			V_level = child.GetComponent<shadowText>();
		}
		else if (child.name == "DV_name")
		{
			V_name = child.GetComponent<shadowText>();
		}
		else if (child.name == "DV_cost")
		{
			V_cost = child.GetComponent<shadowText>();
		}
		else if (child.name == "E_DV_name")
		{
			E_V_name = child.GetComponent<shadowText>();
		}
		else if (child.name == "E_DV_cost")
		{
			E_V_cost = child.GetComponent<shadowText>();
		}
		else if (child.name == "DV_coinneed")
		{
			DV_coinneed = child.GetComponent<shadowText>();
		}
		else if (child.name == "E_DV_HP")
		{
			E_V_hp = child.GetComponent<shadowText>();
		}
		else if (child.name == "E_DV_attack")
		{
			E_V_attack = child.GetComponent<shadowText>();
		}
		else if (child.name == "E_DV_defense")
		{
			E_V_defense = child.GetComponent<shadowText>();
		}
		else if (child.name == "E_base_icon")
		{
			E_base_icon = child.gameObject;
		}
		else if (child.name == "E_DV_lvl")
		{
			E_V_level = child.GetComponent<shadowText>();
		}
	}

	public void StartEvolve()
	{
		if (canEvolve)
		{
			// Sends the target's unique id and the evolution target id; a fresh shinkaData
			// receives the reply, and OnEvolveOK is called by name when the request completes.
			DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.SHINKA);
			shinkaRequestParam shinkaRequestParam = new shinkaRequestParam();
			shinkaRequestParam.target = main.selectedEvolveCharUniqueID.ToString();
			shinkaRequestParam.evolve_id = card.data.evolve[selEvolve].evolve_targetid.ToString();
			dataRequest.SetParam(shinkaRequestParam);
			DataMaster.instance.shinkaData = new shinkaDataObject();
			dataRequest.dataObject = DataMaster.instance.shinkaData;
			DataControl.inst.StartRequest(dataRequest, base.gameObject, "OnEvolveOK");
		}
		else
		{
			string text = string.Empty;
			// Error messages are checked in this order: level first, then coins; any other block,
			// such as short materials or no evolution target, gets the generic message.
			if (!isMaxLevel)
			{
				text = string.Format(LocalStrings.getText("evolutionerrormessage1"), card.data.maxlevel, card.level);
			}
			else if ((long)cost > (long)DataManager.inst.coins)
			{
				text = string.Format(LocalStrings.getText("evolutionerrormessage2"), cost, DataManager.inst.coins);
			}
			else
			{
				text = LocalStrings.getText("evolutionerrormessage3");
			}
			CommonPopup commonPopup = OpenDialog("DLGConfirm");
			commonPopup.SetMessage(text);
		}
	}

	public void OnEvolveOK()
	{
		// A non-empty error shows a wrapped popup; otherwise a positive evolved character id
		// refreshes the header and moves to the evolution animation. Any other reply does nothing.
		if (DataMaster.instance.shinkaData.error.Length > 0)
		{
			CommonPopup commonPopup = OpenDialog("DLGConfirm");
			commonPopup.SetMessage(xUtil.ResolveTextSize(DataMaster.instance.shinkaData.error, 16, 5, true, true, false));
		}
		else if (DataMaster.instance.shinkaData.shinka_char_id > 0)
		{
			main.Header.UpdateUser();
			main.LoadScreen("ScreenShinkaAnimate");
		}
	}

	public void EvoList(string v)
	{
		if (evolistdlg != null)
		{
			return;
		}
		// The close callback clears evolistdlg so the list can be opened again.
		CommonPopup commonPopup = OpenDialog("DLGEvoSozaiList", delegate
		{
			evolistdlg = null;
		});
		evolistdlg = commonPopup.gameObject;
	}
}
