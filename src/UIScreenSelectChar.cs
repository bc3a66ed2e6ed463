using UnityEngine;

/// <summary>
/// List of the player's characters to pick one to enhance, evolve or lock. SetMode switches
/// between "enhance" (the start), "evolve" and "lock"; the list marks the characters the mode
/// cannot take. A tap opens the mode's confirm popup, and its OK goes on to the enhance or evolve
/// screen or toggles the lock.
/// </summary>
public class UIScreenSelectChar : UIScreen
{
	public UICharListScroll ScrollCharSelect;

	public System.Action OnSelectChar;
	public System.Action OnStartEvolve;
	public System.Action OnStartEnhance;

	string mode = "enhance";
	CardManager selCard;
	CommonPopup popup;
	bool filterDone;

	public override string GetTitleName()
	{
		return LocalStrings.getText("REINFORCED_SYNTHETIC");
	}

	public override void Init()
	{
		base.Init();
		if (menuT != null) {
			ScrollCharSelect.OnTapIcon = SelectChar;
			ScrollCharSelect.SetFilter = FilterCard;
		}
	}

	public override void Proc()
	{
		base.Proc();
		// The list makes its cards after Init, so the marks are set once they exist.
		if (!filterDone && ScrollCharSelect != null && ScrollCharSelect.cards != null) {
			filterDone = true;
			ScrollCharSelect.RunFilter();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	public void SetMode(string m)
	{
		mode = m;
		if (ScrollCharSelect != null && ScrollCharSelect.cards != null) {
			ScrollCharSelect.RunFilter();
		}
	}

	/// <summary>
	/// The setters clear their marks first, since each one also sets the dimming and input state.
	/// </summary>
	void FilterCard(CardManager c)
	{
		if (c.uicard == null || c.data == null) {
			return;
		}
		c.uicard.isMaxLevel = false;
		c.uicard.isCantEvolve = false;
		c.uicard.isLocked = DataManager.inst.IsLockedUnit((int)c.uniqueID);

		if (mode == "enhance") {
			c.uicard.isMaxLevel = c.isMaxLevel;
		} else if (mode == "evolve") {
			c.uicard.isCantEvolve = !CanEvolve(c);
		}
	}

	bool CanEvolve(CardManager c)
	{
		return c.data.evolve != null && c.data.evolve.Count > 0 && c.data.evolve[0].evolve_targetid > 0;
	}

	void SelectChar(CardManager c)
	{
		if (c == null || c.id <= 0 || popup != null) {
			return;
		}
		// The marked cards are already shut to taps; this keeps the rule when a tap comes anyway.
		if ((mode == "enhance" && c.isMaxLevel) || (mode == "evolve" && !CanEvolve(c))) {
			return;
		}
		selCard = c;
		if (OnSelectChar != null) {
			OnSelectChar();
		}

		if (mode == "evolve") {
			popup = OpenDialog("DLGConfirmEvolve", (int x) => {
				popup = null;
				if (x == 1) {
					StartEvolve();
				}
			}, () => {
				(popup as DLGConfirmEvolve).SetIcon(selCard);
			});
		} else if (mode == "lock") {
			bool locked = DataManager.inst.IsLockedUnit((int)c.uniqueID);
			popup = OpenDialog("DLGConfirmLock", (int x) => {
				popup = null;
				if (x == 1) {
					if (locked) {
						DataManager.inst.RemLockedUnit((int)selCard.uniqueID);
					} else {
						DataManager.inst.AddLockedUnit((int)selCard.uniqueID);
					}
					ScrollCharSelect.RunFilter();
				}
			}, () => {
				(popup as DLGConfirmLock).SetIcon(selCard);
			});
			DLGConfirmLock dlg = popup as DLGConfirmLock;
			if (dlg != null) {
				dlg.locked = locked;
			}
		} else {
			popup = OpenDialog("DLGConfirmEnhance", (int x) => {
				popup = null;
				if (x == 1) {
					StartEnhance();
				}
			}, () => {
				(popup as DLGConfirmEnhance).SetIcon(selCard);
			});
		}
	}

	void StartEnhance()
	{
		main.selectedEnhanceCharUniqueID = selCard.uniqueID;
		main.selectedEnhanceCharLevel = selCard.level;
		main.selectedEnhanceCharExp = selCard.exp;
		main.LoadScreen("ScreenConfirmChooseMaterial");
		if (OnStartEnhance != null) {
			OnStartEnhance();
		}
	}

	void StartEvolve()
	{
		main.selectedEvolveCharUniqueID = selCard.uniqueID;
		main.LoadScreen("ScreenConfirmEvolve");
		if (OnStartEvolve != null) {
			OnStartEvolve();
		}
	}
}
