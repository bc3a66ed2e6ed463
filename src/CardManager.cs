using UnityEngine;

/// <summary>
/// One character card: its master data, the owned copy it stands for (uniqueID 0 when it is not
/// owned) and the icon object made for it. An id of -1 means the card could not be resolved.
/// </summary>
public class CardManager
{
	public int id = -1;
	public uint uniqueID;
	public int level = 1;
	public int exp;
	public bool isMaxLevel;

	public charCardDataObject data;
	public userCharData userData;

	// The icon object and the card script on it; uicard stays null for dictionary icons.
	public GameObject card;
	public UICard uicard;

	bool iconLoaded;

	/// <summary>
	/// A card from master data only, such as a gacha prize, a friend's unit or a dictionary entry.
	/// </summary>
	public void Init(int _id, int _exp, int _level)
	{
		data = DataMaster.instance.charData.GetCardDataByID(_id);
		userData = null;
		uniqueID = 0;
		exp = _exp;
		level = _level;
		id = (data != null) ? _id : -1;
		SetMaxLevel();
	}

	/// <summary>
	/// A card from the player's own list. An unknown unique ID leaves id at -1.
	/// </summary>
	public void InitWithUniqueID(uint _uid)
	{
		uniqueID = _uid;
		OnReloadData(_uid);
	}

	/// <summary>
	/// Reads the owned copy again after the user data was refreshed (level, exp and stamina may have
	/// changed) and brings the icon up to date.
	/// </summary>
	public void OnReloadData(uint _uid)
	{
		userData = DataMaster.instance.userData.charData.GetCharDataByUniqueID(_uid);
		if (userData == null) {
			id = -1;
			data = null;
			return;
		}
		data = DataMaster.instance.charData.GetCardDataByID(userData.cardID);
		id = (data != null) ? userData.cardID : -1;
		level = userData.level;
		exp = userData.exp;
		SetMaxLevel();

		if (uicard != null) {
			uicard.P_lvl = level;
			uicard.InitUserData(userData);
		}
	}

	void SetMaxLevel()
	{
		isMaxLevel = (data != null && level >= data.maxlevel);
	}

	/// <summary>
	/// Makes the card icon from prefabs/util/(prefab) under parent. Owned cards show their stamina
	/// gauge; a long press on the icon opens the detail popup for this card.
	/// </summary>
	public void MakeAndShowCard(GameObject parent, float scale = 1f, string prefab = "card_base")
	{
		card = Object.Instantiate(Resources.Load("prefabs/util/" + prefab)) as GameObject;
		PlaceCard(parent, scale);

		uicard = card.GetComponent<UICard>();
		if (uicard != null) {
			uicard.card = this;
			uicard.P_lvl = level;
			if (userData != null) {
				uicard.InitUserData(userData);
			}
		}
		SetIconTexture(id, card);
		iconLoaded = true;
	}

	/// <summary>
	/// Dictionary icon: the picture is left blank until SetIconTextureFromData, which the
	/// dictionary calls only for characters the player has met.
	/// </summary>
	public void MakeAndShowCardDict(GameObject parent, float scale = 1f)
	{
		card = Object.Instantiate(Resources.Load("prefabs/util/card_base_dict")) as GameObject;
		PlaceCard(parent, scale);

		uicard = null;
		UIDictCard dcard = card.GetComponent<UIDictCard>();
		if (dcard != null) {
			dcard.card = this;
		}
		iconLoaded = false;
	}

	void PlaceCard(GameObject parent, float scale)
	{
		if (parent != null) {
			card.transform.parent = parent.transform;
		}
		card.transform.localPosition = Vector3.zero;
		card.transform.localScale = Vector3.one * scale;
	}

	/// <summary>
	/// The dictionary calls this every half second for visible icons, so the texture is loaded only
	/// once.
	/// </summary>
	public void SetIconTextureFromData()
	{
		if (iconLoaded || card == null) {
			return;
		}
		SetIconTexture(id, card);
		iconLoaded = true;
	}

	/// <summary>
	/// Replaces the tap action of the icon. Cards that got no icon (id -1) are skipped.
	/// </summary>
	public void SetTap(System.Action<int> act)
	{
		if (card == null) {
			return;
		}
		xUIButton btn = card.GetComponent<xUIButton>();
		if (btn != null) {
			btn.doOnTap = act;
		}
	}

	/// <summary>
	/// Puts the character's icon picture on the object's renderer, on a copy of its material so
	/// that other icons sharing the material keep their picture.
	/// </summary>
	public static void SetIconTexture(int char_id, GameObject go, bool needsResourceReload = false)
	{
		if (go == null) {
			return;
		}
		Renderer r = go.GetComponent<Renderer>();
		if (r == null) {
			return;
		}
		Material m = new Material(r.sharedMaterial);
		m.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + char_id.ToString("D7"), 1, needsResourceReload);
		r.material = m;
	}
}
