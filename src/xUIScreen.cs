using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A menu page. Create loads it from gui/screen/NAME under the menu; the menu fades it in with
/// FadeIn, hands it frames with Proc while it shows, and fades it out with FadeOut before it
/// destroys it.
/// </summary>
public class xUIScreen : xUICanvas
{
	/// <summary>The title the header shows.</summary>
	public new string name = "";
	/// <summary>The menu that made the screen.</summary>
	[System.NonSerialized] public Transform menuT;
	public bool CanGoBack = true;
	/// <summary>Which background the menu shows behind the page (1 is the map).</summary>
	public int bgIndex;
	public bool effectOnly;
	public float fadeInTime = 0.3f;
	public float fadeOutTime = 0.2f;
	/// <summary>Set by the menu: false shows the page at once instead of fading it in.</summary>
	public bool InitFade = true;
	/// <summary>The objects that fade, when the page sets them; else the whole page fades.</summary>
	[System.NonSerialized] public GameObject[] FadeParts;

	bool fadingIn;
	bool fadedIn;
	bool fadingOut;
	Dictionary<GameObject, float> saveAlphas;

	public static xUIScreen Create(string name, Transform parent)
	{
		Object prefab = Resources.Load("gui/screen/" + name);
		if (prefab == null) {
			return null;
		}
		GameObject go = Instantiate(prefab) as GameObject;
		if (go == null) {
			return null;
		}
		// The menu keeps the page's object name for its back history.
		go.name = name;
		Vector3 lp = go.transform.localPosition;
		Vector3 ls = go.transform.localScale;
		go.transform.parent = parent;
		go.transform.localPosition = lp;
		go.transform.localScale = ls;
		xUIScreen screen = go.GetComponent<xUIScreen>();
		if (screen != null) {
			screen.menuT = parent;
		}
		return screen;
	}

	/// <summary>
	/// The menu shows the page's title in its header as it makes the page, before the page's Init
	/// has set it; once Init has run, the header takes the title again.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		if (MenuMain.inst != null && MenuMain.inst.curScreen == this) {
			MenuMain.inst.Header.UpdateHeader(GetTitleName(), CanGoBack);
		}
	}

	public virtual void Proc()
	{
	}

	public virtual string GetTitleName()
	{
		return name;
	}

	public virtual void UpdateUser()
	{
	}

	public virtual void OnFadeInComplete()
	{
	}

	public virtual void InitFadeOut()
	{
	}

	/// <summary>Asked each frame after the fade-out; the page is destroyed once it answers true.</summary>
	public virtual bool BeforeDestory()
	{
		return true;
	}

	/// <summary>Fades the page in over fadeInTime; elap is the time since the fade began. True when done.</summary>
	public bool FadeIn(float elap)
	{
		if (!fadingIn) {
			fadingIn = true;
			fadedIn = false;
			fadingOut = false;
			// Taken once, so a fade-in after a cut-short fade-out restores the page's own alphas.
			if (saveAlphas == null) {
				SaveAlphas();
			}
		}
		float r = (InitFade && fadeInTime > 0f) ? Mathf.Clamp01(elap / fadeInTime) : 1f;
		SetAlpha(r);
		if (r < 1f) {
			return false;
		}
		if (!fadedIn) {
			fadedIn = true;
			OnFadeInComplete();
		}
		return true;
	}

	/// <summary>Fades the page out over fadeOutTime; elap is the time since the fade began. True when done.</summary>
	public bool FadeOut(float elap)
	{
		if (!fadingOut) {
			fadingOut = true;
			fadingIn = false;
			if (saveAlphas == null) {
				SaveAlphas();
			}
			InitFadeOut();
		}
		float r = fadeOutTime > 0f ? Mathf.Clamp01(elap / fadeOutTime) : 1f;
		SetAlpha(1f - r);
		return r >= 1f;
	}

	void SaveAlphas()
	{
		saveAlphas = new Dictionary<GameObject, float>();
		foreach (GameObject go in FadeTargets()) {
			xUtil.SetInitGUIColors(go, ref saveAlphas);
		}
	}

	void SetAlpha(float a)
	{
		foreach (GameObject go in FadeTargets()) {
			xUtil.SetExAlpha(go, a, saveAlphas);
		}
	}

	GameObject[] FadeTargets()
	{
		if (FadeParts != null && FadeParts.Length > 0) {
			return FadeParts;
		}
		return new GameObject[] { gameObject };
	}

	/// <summary>Opens the popup gui/popup/NAME over the page.</summary>
	public CommonPopup OpenDialog(string name, System.Action<int> onClose = null, System.Action onOpen = null)
	{
		GameObject go = Instantiate(Resources.Load("gui/popup/" + name)) as GameObject;
		if (go == null) {
			return null;
		}
		go.transform.parent = transform;
		CommonPopup popup = go.GetComponent<CommonPopup>();
		if (popup != null) {
			popup.OnClose = onClose;
			popup.OnOpen = onOpen;
		}
		return popup;
	}
}
