/*
 * Plays the enhancement animation. The enhanced card slides into view, the material icons spiral
 * in around it and are absorbed one at a time with flashes, and then the card moves aside and the
 * result screen loads. Proc advances step through a fixed sequence and times each phase by elap,
 * which is reset at most transitions; step 2 hands control to Animate until it reports completion.
 * SkipAnim can jump straight to the final step, and OnAnimateFinished is called when the result
 * screen is loaded.
 */
using System;
using UnityEngine;

public class UIScreenEnhanceAnimate : UIScreenCard
{
	private float elap;

	private bool didTransition;

	private GameObject[] sac;

	private GameObject sacParent;

	public Material[] elemMats;

	private Material bgmat;

	private float Rot;

	private GameObject base_pic;

	public Camera cam3d;

	public Action OnAnimateFinished;

	/// <summary>
	/// Phase of Proc: 0 wait, 1 card entry, 2 materials, 3 card moves aside, 4 finish, then idle.
	/// </summary>
	private int step;

	/// <summary>
	/// -1 while the materials spiral in, then the index of the material being absorbed, and equal
	/// to sac.Length once all are absorbed.
	/// </summary>
	private int currentCard = -1;

	private GameObject XLFlash;

	private float bgrot;

	private int taptimes;

	private Color bgcol = new Color(0.5f, 0.5f, 0.5f, 1f);

	/// <summary>
	/// Radius of the material ring.
	/// </summary>
	private float dis = 2000f;

	public override string GetTitleName()
	{
		return LocalStrings.getText("REINFORCED_SYNTHETIC");
	}

	public override void Init()
	{
		base.Init();
		name = LocalStrings.getText("REINFORCED_SYNTHETIC");
		elap = 0f;
		didTransition = false;
		card = new CardManager();
		card.InitWithUniqueID(main.selectedEnhanceCharUniqueID);
		elementDataObject elementDataByID = DataMaster.instance.systemData.GetElementDataByID(card.data.element);
		// Parent for all material icons, so clearAll removes them with one Destroy and step 2 can
		// turn them together.
		sacParent = new GameObject();
		sacParent.transform.localPosition = Vector3.zero;
		sacParent.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
		sacParent.transform.localScale = Vector3.one;
		Transform t = base.transform.Find("base_pic");
		base_pic = t.gameObject;
		MakBigCard(t);
		// Parked off screen until step 1 brings it in.
		base_pic.transform.localPosition = Vector3.up * 2000f;
		System.Collections.Generic.List<int> sozai_items = DataMaster.instance.kyoukaData.sozai_items;
		sac = new GameObject[sozai_items.Count];
		for (int i = 0; i < sac.Length; i++)
		{
			// Materials are spaced evenly on a ring: with 4 items, item i sits at i*90 degrees
			// plus Rot, dis units from the centre and 10 units toward the camera.
			Vector3 position = Quaternion.Euler(0f, 0f, (float)i * (360f / (float)sac.Length) + Rot) * Vector3.up * dis + new Vector3(0f, 0f, -10f);
			sac[i] = (UnityEngine.Object.Instantiate(Resources.Load("FXs/Sac"), position, Quaternion.identity) as GameObject);
			CardManager.SetIconTexture(sozai_items[i], sac[i], false);
			xUtil.SetLayerDeep(sac[i].transform, 12);
			// Hidden until step 1 ends.
			sac[i].SetActive(value: false);
			sac[i].transform.parent = sacParent.transform;
			sac[i].transform.localEulerAngles = Vector3.zero;
		}
		step = 0;
		MenuMain.inst.ShowTopMenuItems(isShow: false, 0.5f);
	}

	private bool Animate()
	{
		if (sac.Length < 1)
		{
			return false;
		}
		// After the last material, the first frame builds the big flash; true is returned only
		// once elap reaches 1 second.
		if (currentCard == sac.Length)
		{
			if (elap < 1f)
			{
				if (!XLFlash)
				{
					GameObject gameObject = new GameObject("dumpOnFade");
					gameObject.transform.parent = null;
					gameObject.name = "dumpOnFade";
					gameObject.transform.position = Vector3.zero;
					base_pic.transform.parent = gameObject.transform;
					cam3d.transform.parent = gameObject.transform;
					base_pic.transform.localScale = new Vector3(249f, 249f, 1f);
					XLFlash = (UnityEngine.Object.Instantiate(Resources.Load("FXs/FlashCardBig"), base_pic.transform.position - base_pic.transform.forward * 10f, base_pic.transform.rotation) as GameObject);
					xUtil.SetLayerDeep(XLFlash.transform, 12);
					csound.SeReq(79);
				}
				return false;
			}
			Debug.LogWarning("powerup finished");
			return true;
		}
		if (currentCard < 0)
		{
			// Over 2 seconds the ring eases through a full 360-degree turn and shrinks from radius
			// 1000 to 200.
			if (elap < 2f)
			{
				float t = TweenFunc.easeOutCirc(0f, 1f, elap / 2f);
				Rot = Mathf.SmoothStep(0f, 360f, t);
				dis = Mathf.SmoothStep(1000f, 200f, t);
				for (int i = 0; i < sac.Length; i++)
				{
					Vector3 localPosition = Quaternion.Euler(0f, 0f, (float)i * (360f / (float)sac.Length) + Rot) * Vector3.up * dis + new Vector3(0f, 0f, -10f);
					sac[i].transform.localPosition = localPosition;
				}
			}
			else
			{
				// Snaps to the final ring and starts absorbing material 0.
				for (int j = 0; j < sac.Length; j++)
				{
					Vector3 localPosition2 = Quaternion.Euler(0f, 0f, (float)j * (360f / (float)sac.Length) + Rot) * Vector3.up * 200f + new Vector3(0f, 0f, -10f);
					sac[j].transform.localPosition = localPosition2;
				}
				currentCard++;
				elap = 0f;
			}
			return false;
		}
		// Each material drops from radius 200 to the centre in 0.15 seconds; from the second
		// material on, the card shrinks from 250 to 245 as it lands.
		if (elap < 0.15f)
		{
			dis = TweenFunc.easeInCirc(200f, 0f, Mathf.Clamp01(elap / 0.15f));
			Vector3 localPosition3 = Quaternion.Euler(0f, 0f, (float)currentCard * (360f / (float)sac.Length) + Rot) * Vector3.up * dis + new Vector3(0f, 0f, -10f);
			sac[currentCard].transform.localPosition = localPosition3;
			if (currentCard > 0)
			{
				base_pic.transform.localScale = Vector3.Lerp(new Vector3(250f, 250f, 1f), new Vector3(245f, 245f, 1f), elap / 0.15f);
			}
		}
		else
		{
			// Hides the icon, attaches a flash to it and moves on to the next material.
			sac[currentCard].GetComponent<Renderer>().enabled = false;
			GameObject gameObject2 = (UnityEngine.Object.Instantiate(Resources.Load("FXs/FlashCard"), base_pic.transform.position - base_pic.transform.forward * 10f, base_pic.transform.rotation) as GameObject);
			xUtil.SetLayerDeep(gameObject2.transform, 12);
			gameObject2.transform.parent = sac[currentCard].transform;
			currentCard++;
			elap = 0f;
			csound.SeReq(24);
		}
		return false;
	}

	private void clearAll()
	{
		UnityEngine.Object.Destroy(sacParent);
	}

	public override void Proc()
	{
		base.Proc();
		elap += Time.deltaTime;
		bgrot += 30f * Time.deltaTime;
		// Wraps by whole turns so bgrot stays at or below 360.
		while (bgrot > 360f)
		{
			bgrot -= 360f;
		}
		switch (step)
		{
		case 0:
			if (elap > 0.5f)
			{
				step++;
				elap = 0f;
				csound.SeReq(23);
			}
			break;
		case 1:
		{
			float t2 = Mathf.Clamp01(elap / 1f);
			// Over 1 second the card rises from 500 below to the centre, turns from 80 degrees to
			// face forward and fades in.
			base_pic.transform.localPosition = Vector3.Lerp(Vector3.up * -500f, Vector3.zero, TweenFunc.easeOutQuad(0f, 1f, t2));
			base_pic.transform.localEulerAngles = new Vector3(TweenFunc.linear(5f, 0f, t2), TweenFunc.linear(80f, 0f, t2), 0f);
			xUtil.SetExAlpha(base_pic, t2);
			if (elap > 1f)
			{
				step++;
				elap = 0f;
				for (int i = 0; i < sac.Length; i++)
				{
					sac[i].SetActive(value: true);
				}
			}
			break;
		}
		case 2:
			if (Animate())
			{
				if (!didTransition)
				{
					step++;
					elap = 0f;
				}
			}
			else if (currentCard < 0)
			{
				float t = Mathf.Clamp01(elap / 1f);
				base_pic.transform.localEulerAngles = new Vector3(0f, TweenFunc.linear(0f, -30f, t), 0f);
				sacParent.transform.localEulerAngles = new Vector3(0f, TweenFunc.linear(0f, -30f, t), 0f);
			}
			break;
		case 3:
		{
			float t3 = Mathf.Clamp01(elap / 0.3f);
			// Over 0.3 seconds the card moves to (10, 87) and turns back to face forward.
			base_pic.transform.localPosition = Vector3.Lerp(Vector3.up * 0f, new Vector3(10f, 87f, 0f), TweenFunc.easeOutQuad(0f, 1f, t3));
			base_pic.transform.localEulerAngles = new Vector3(0f, TweenFunc.linear(-30f, 0f, t3), 0f);
			if (elap > 0.3f)
			{
				step++;
			}
			break;
		}
		case 4:
			// Runs once: the menu returns, the materials are destroyed, the result screen loads
			// and the callback fires; step then moves past every case, so Proc does nothing more.
			MenuMain.inst.ShowTopMenuItems(isShow: true, 0.3f);
			didTransition = true;
			clearAll();
			main.LoadScreen("ScreenEnhanceResult");
			if (OnAnimateFinished != null)
			{
				OnAnimateFinished();
			}
			step++;
			break;
		default:
			return;
		}
	}

	public void SkipAnim()
	{
		taptimes++;
		// The first tap is ignored; later taps during steps 1 to 3 jump to the finish and skip the
		// rest of the animation.
		if (taptimes > 1 && step > 0 && step < 4)
		{
			step = 4;
		}
	}
}
