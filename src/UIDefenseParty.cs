/*
 * Extends the slot canvas to edit a defense party on a 3D stage. Each filled slot also owns a
 * UnitObject drop area with grid cells, deployed troops and a draggable icon. Init sizes the
 * per-slot arrays to PARTY_UNIT_MAX and overlays a lock on slots beyond the unlocked count.
 * SetDefender rebuilds a saved defender in its slot, while SetIcon lets the player pick, replace
 * or remove one through the character list dialog. PositionTroops is the shared step that builds
 * the unit, searches for a free grid spot, then places troops and the icon.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIDefenseParty : UICharCanvas {
	
	public UnitObject[] units;
	private float IconScale = 0.8f;
	public UnitDragDrop3D[] dragicon;
	
	private List<CardHolderCard> dcardUI;
	
	public System.Action OnSetUnit;
	public System.Action OnDecideUnit;
	
	/// <summary>
	/// Icons must already hold an anchor for every locked index, or placing the lock throws.
	/// </summary>
	public override void Init() {
		base.Init();
		dragicon = new UnitDragDrop3D[DataManager.PARTY_UNIT_MAX];
		units = new UnitObject[DataManager.PARTY_UNIT_MAX];
		dcardUI = new List<CardHolderCard>();
		for (int i = 0; i < DataManager.PARTY_UNIT_MAX; i++) {
			CardHolderCard card = new CardHolderCard();
			dcardUI.Add(card);
			units[i] = null;
			dragicon[i] = null;
		}
		int init_num = DataManager.inst.KuniPower.kuni_slots;
		GameObject lockPrefab = Resources.Load("prefabs/util/slot_lock") as GameObject;

		// Slots at index kuni_slots and above get a lock. For example, 3 unlocked of 5 puts locks
		// on slots 3 and 4.
		for (int i = init_num; i < DataManager.PARTY_UNIT_MAX; i++) {
			if (i >= DataManager.inst.KuniPower.kuni_slots) {
				GameObject dt = (GameObject)GameObject.Instantiate(lockPrefab);
				dt.transform.parent = Icons[i].transform;
				dt.transform.localPosition = new Vector3(0, 0, -1);
				dt.transform.localScale = Vector3.one;
			}
		}
	}
	
	public void SetDefender(defenseCharDataObject dchar, int id){
		if (dchar == null) {
			return;
		}
		// The saved slot number is 1-based, so slot 1 fills index 0.
		int num = dchar.slot -1;
		// もとのがあったらさよなら
		foreach (Transform obj in Icons[num].transform) {
			GameObject.Destroy(obj.gameObject);
		}
		MakeCard(num, (uint)dchar.member_char_id, IconScale);
		// If the card could not be made, the slot is left cleared with no unit.
		if (cards[num] == null || cards[num].uicard == null) {
			return;
		}
		// The saved start_x and start_y become the drop area's x and z.
		units[num] = PositionTroops(num, cards[num].uicard, dchar.start_x, dchar.start_y);
		// 経路もろもろセット
		dchar.ParsePathData();
		units[num].SetAIPath(dchar.path);
		units[num].UnitId = id;
		units[num].goPathDelay = dchar.delay;
		units[num].goPathSpeed = dchar.speed;
		cards[num].uicard.stamina_bar.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Slots at or past kuni_slots show an error and release the pending index. OnSetUnit fires
	/// before the dialog opens, and OnDecideUnit fires only for a real pick. A uniqueId of 0 comes
	/// from the remover tile and clears the slot, while negative values just end the pick.
	/// </summary>
	public override void SetIcon(string inum) {
		if (!PartyChange) {
			return;
		}
		if (SetIconIndex == -1) {
			SetIconIndex = int.Parse(inum);
			if (SetIconIndex >= DataManager.inst.KuniPower.kuni_slots) {
				UIScreen.ShowErrorMsg(LocalStrings.getText("RELEASED_EXPLAIN"), delegate(int uniqueId) {	});
				SetIconIndex = -1;
				return;
			}
			if (CardCount < (SetIconIndex+1)) {
				CardCount = (SetIconIndex+1);
			}
			CommonPopup popup = null;
			if (OnSetUnit != null) {
				OnSetUnit();
			}
			popup = DefenseMain.inst.OpenDialog("CharListDialog", delegate(int uniqueId) {
				if (uniqueId > 0) {
					if (OnDecideUnit != null) {
						OnDecideUnit();
					}
					if (Icons[SetIconIndex] != null) {
						// 既にユニットが置かれている時は消す
						if (units[SetIconIndex] != null) {
							// When replacing, the old drag path and troop objects are destroyed
							// before their parent, then a new card and unit are built. MakeCard
							// recalculates cost on this path.
							units[SetIconIndex].DragPathClear();
							// ユニット子を消して
							foreach (UnitChar one in units[SetIconIndex].units) {
								GameObject.Destroy(one.gchar.gameObject);
							}
							// 親を消して
							GameObject.Destroy(units[SetIconIndex].gameObject);
							units[SetIconIndex] = null;
						}
						// 前のカード消して‥
						foreach (Transform obj in Icons[SetIconIndex].transform) {
							GameObject.Destroy(obj.gameObject);
						}
						MakeCard(SetIconIndex, (uint)uniqueId, IconScale);
						units[SetIconIndex] = PositionTroops(SetIconIndex, cards[SetIconIndex].uicard);
						cards[SetIconIndex].uicard.stamina_bar.gameObject.SetActive(false);
					}
				} else if (uniqueId == 0) {
					// 部隊配置一覧の枠を消して解除する
					if (Icons[SetIconIndex] != null) {
						// 既にユニットが置かれている時は消す
						if (units[SetIconIndex] != null) {
							// ユニット子を消して
							foreach (UnitChar one in units[SetIconIndex].units) {
								GameObject.Destroy(one.gchar.gameObject);
							}
							// 親を消して
							GameObject.Destroy(units[SetIconIndex].gameObject);
							units[SetIconIndex] = null;
						}
						// ユニット表示を消して
						Transform t = Icons[SetIconIndex].transform;
						foreach (Transform obj in t) {
							GameObject.Destroy(obj.gameObject);
						}
						cards [SetIconIndex] = null;
					}
					if (onCardChanged != null) {
						onCardChanged(SetIconIndex);
					}
					RecalcCost();
				}
				SetIconIndex = -1;
			}, delegate() {
				DLGCharList down = popup as DLGCharList;
				int sz = 0;
				if (cards[SetIconIndex] != null && cards[SetIconIndex].data != null) {
					sz = cards[SetIconIndex].data.leadership;
				}
				down.FilterOutParty(GetCurrentSet(), DataManager.inst.KuniPower.kuni_cost - (cost - sz), true);
				down.SetCost(cost - sz, DataManager.inst.KuniPower.kuni_cost);
			});
			DLGCharList down1 = popup as DLGCharList;
			// The remover is offered only when the slot already holds a card with data.
			if (cards[SetIconIndex] != null && cards[SetIconIndex].data != null) {
				down1.AddRemover();
			}
			
		}
	}
	
	/// <summary>
	/// Builds a fresh CardHolderCard at the card's id and level, plus a DropArea holding gridx by
	/// gridy cells spaced 50 apart. Example: gridx 3 gives curX -50, so cells sit at x -25, 25 and
	/// 75.
	/// </summary>
	UnitObject PositionTroops(int a, UICard card, float p_startx = -9999, float p_starty = -9999){
		CardHolderCard uicard = dcardUI [a];
		
		uicard.card = new CardManager();
		uicard.card.Init(card.card.id, 0, card.card.level);
		GameObject dropArea = new GameObject("DropArea");
		UnitObject u = dropArea.AddComponent<UnitObject>();
		u.Init();
		dcardUI [a].unitObject = u;
		// 初期位置をセット
		int gCY = card.card.data.gridy[card.card.level-1];
		int gCX = card.card.data.gridx[card.card.level-1];
		// グリッド位置を調整する
		float curY = -((gCY/2)*50);
		float curX = -((gCX/2)*50);
		for(int x=0;x<gCX;x++){
			for(int y=0;y<gCY;y++){
				GameObject obj = Instantiate(Resources.Load("prefabs/util/griddrop")) as GameObject;
				obj.transform.parent = dropArea.transform;
				obj.transform.position = new Vector3(25 + curX + x * 50, 0, 25 + curY + y * 50);
				u.grids.Add(obj);
			}
		}
		u.uiCard = dcardUI[a];
		u.side = CHAR_SIDE.ENEMY;
		u.GridSet();
		// スタートエリアを作る
		Vector3 pos = new Vector3(900f,0,500f);		
		// -9999 in both coordinates means no saved position, so the default (900, 0, 500) is used.
		if (p_startx != -9999 || p_starty != -9999) {
			pos.x = p_startx;
			pos.z = p_starty;
		}
		dropArea.transform.position = pos;
		bool check = GridManager.instance.CheckCanDrop(u);
		// Scans for a free spot in steps of 100 along z. Past z 900 it wraps to z 100 and the next
		// x column, and it gives up once x passes 1300, leaving the area at its last set position.
		while (!check) {
			// 右下の方に移動する 最初は上
			pos.z += 100;
			check = GridManager.instance.CheckCanDrop(u);
			if (!check) {
				if (pos.z > (1000-100)) {
					pos.x += 100;
					pos.z = 100;
					if (pos.x > (1500-200)) {
						break;
					}
				}
				dropArea.transform.position = pos;
			}
		}
		// The chosen cells are toggled off in GridManager before troops are deployed into them.
		GridManager.instance.ToggleCells(u.grids, false);
		// 初期配列
		CardHolder.DeployTroopsInGrid(u, card.card.id, card.card.level, dcardUI[a].card.data, CHAR_SIDE.ENEMY, dcardUI[a], DefenseMain.inst.stage_root.transform);
		u.MakeDragLines();
		u.flag.enemyOff = new Color(0.7f, 0.7f, 0.7f, 0.5f);
		u.flag.enemyPick = new Color(0.5f, 1.0f, 0.5f, 0.5f);
		// Iconを配置する
		GameObject iconPrefab = Instantiate(Resources.Load("prefabs/util/griddropicon")) as GameObject;
		iconPrefab.transform.parent = dropArea.transform;
		// An x offset of 25 for odd widths matches the half-cell offset of the grid cells above.
		iconPrefab.transform.localPosition = new Vector3(gCX%2==0?0:25, 200+u.UnitId*2, 100);
		iconPrefab.transform.localEulerAngles = new Vector3(90,180,0);
		// A material copy lets each icon take its own texture without changing the shared
		// material. The id is padded to 7 digits, so id 42 loads ico_0000042.
		Material newmat = new Material(iconPrefab.GetComponent<Renderer>().sharedMaterial);
		newmat.mainTexture = DownloadManager.LoadTexture("images/monster/icon/ico_" + uicard.card.id.ToString("D7"));
		iconPrefab.GetComponent<Renderer>().material = newmat;
		UnitDragDrop3D unitdrag = iconPrefab.GetComponent<UnitDragDrop3D>();
		unitdrag.dropArea = dropArea;
		newmat.color = Color.white;
		unitdrag.iconmat = newmat;
		unitdrag.dropAreaMObj = u;
		unitdrag.uiCard = uicard;
		unitdrag.hide.SetActive(false);
		if (RTSCam3.instance != null) {
			unitdrag.ScaleIcon(RTSCam3.instance.cam_height);
		}
		dragicon[a] = unitdrag;
        // The hide marker is shown only when the unit's status is HIDING.
        if (u.status == UNIT_STATUS.HIDING)
        {
            unitdrag.hide.SetActive(true);
        }
        else
        {
            unitdrag.hide.SetActive(false);
        }
		u.flag.ScaleRing(1, true);
		return u;
	}
}
