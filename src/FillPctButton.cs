/*
 * Shows a button whose two filler sprites grow from empty to full over a set time. SetFillTime
 * starts the timer, and Update redraws both fillers at most every 0.2 s by scaling their height
 * and texture by the elapsed fraction, with the whole seconds left shown as text. When the timer
 * is done, the fillers pulse in brightness. Awake gives each filler its own material copy.
 */
using UnityEngine;

public class FillPctButton : xUITouchable 
{
	public exSprite Filler;
	public exSprite Filler2;
	public shadowText tleft;
	
	private Material fmat;
	private Material fmat2;
	private Vector2 offset;
	private Vector3 fscale;
	
	private float origScale;
	private float toFillTime;
	private float toFillCount;
	
	private Color blink = new Color(1,1,1,1);

	private float udDel = 0.0f;
	private float elap = 0.0f;
	
	/// <summary>
	/// Restarts the fill from zero. A total of 0 makes Update go straight to the pulsing branch.
	/// </summary>
	public void SetFillTime(float tot) {
		this.toFillTime = tot;
		this.toFillCount = 0;
	}
		
	protected override void Awake()
	{
		base.Awake();

		// Copies of the shared materials let each button change texture scale without touching
		// other sprites.
		fmat = new Material(Filler.gameObject.GetComponent<Renderer>().sharedMaterial);
		fmat2 = new Material(Filler2.gameObject.GetComponent<Renderer>().sharedMaterial);
		
		Filler.gameObject.GetComponent<Renderer>().material=fmat;
		Filler2.gameObject.GetComponent<Renderer>().material=fmat2;
		
		offset = new Vector2(1,1);
		fscale = Filler.transform.localScale;
		// The starting height is kept as the full-fill height that later scales are taken from.
		origScale = fscale.y;
		tleft.SetText(string.Empty);
	}
	
	public void ResetTexture(Texture tex) {
		fmat.mainTexture = tex;
		Filler.gameObject.GetComponent<Renderer>().material=fmat;
	}
	
	protected override void Update()
	{
		base.Update();
		
		float dt = Time.deltaTime;
		
		elap += dt;
		
		if (toFillCount < toFillTime) 
		{
			toFillCount += dt;
			
			// Example: with a total of 10 s, after 2.5 s pct is 0.25 and the height is a quarter
			// of full. The label shows 7 seconds, since 7.5 is truncated. The last frame always
			// redraws, so the fill ends exactly at 1.
			if (udDel <= 0.0f || toFillCount >= toFillTime) {
				float pct = toFillCount/toFillTime;
				offset.y = pct;
				fmat.SetTextureScale("_MainTex", offset);
				fmat2.SetTextureScale("_MainTex", offset);
				
				fscale.y = origScale * pct;
				Filler.gameObject.transform.localScale = fscale;	
				Filler2.gameObject.transform.localScale = fscale;
				udDel = 0.2f;
				tleft.SetText(((int)(this.toFillTime-toFillCount))+LocalStrings.unit_sec[LocalStrings.LANG]);
			}
			udDel -= dt;
			
			if (toFillCount >= toFillTime) {
				tleft.SetText(string.Empty);
			}
		}else {
			// The brightness runs from 0.7 to 1.0 as abs(sin) goes from 0 to 1. It repeats every
			// π/5, about 0.63 s.
			blink.r = blink.g = blink.b = 0.7f + Mathf.Abs(Mathf.Sin(elap * 5.0f) * 0.3f);
			Filler.color = blink;
			Filler2.color = blink;
		}
	}
	
	/// <summary>
	/// Empties both fillers and clears their tint without touching the timer, so a running fill
	/// redraws over this on its next update.
	/// </summary>
	public void ZeroFill() {
		
		offset.y = 0.0f;
		fmat.SetTextureScale("_MainTex", offset);
		fmat2.SetTextureScale("_MainTex", offset);
		
		fscale.y = origScale * 0.0f;
		Filler.gameObject.transform.localScale = fscale;	
		Filler2.gameObject.transform.localScale = fscale;
		
		Filler.color = Color.white;
		Filler2.color = Color.white;
	}
	
	public void SetActive(bool a) {
		gameObject.SetActive(a);
	}
	
	public void SetCatapult(SiegeCatapult cp) {
	}
	
}
