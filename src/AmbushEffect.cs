/*
 * Plays a timed pop-up effect: an optional approach move toward GoToPosition, then a text sprite
 * that zooms, pulses, faces the camera and fades out, with the blast object and the
 * ArrowPushEffect switched on early in the run. Start prepares a private text material and the
 * move duration. Update runs the timeline from elapsed, which advances only after any approach
 * move has finished, and destroys the object after 5 seconds.
 */
using UnityEngine;

public class AmbushEffect : MonoBehaviour {

	public float effect_rot
	{
		get { return electric.transform.localEulerAngles.y; }
		set { electric.transform.localEulerAngles = new Vector3(0, value, 0); }
	}
	
	// Use this for initialization
	protected void Start ()
	{
		elapsed = 0;
		blast.SetActive(false);
		electric.SetActive(true);
		arrowEffect.enabled = false;
		effectOn = false;
		blastOn = false;
		tscale = text.transform.localScale;
		text.transform.localScale = Vector3.one * 0.2f;
		
		// The material is copied so that fading this text's alpha does not change other objects
		// sharing the original, and the text starts fully transparent.
		textMat = new Material(text.GetComponent<Renderer>().sharedMaterial);
		textCol = new Color(1,1,1,0);
		textMat.color = textCol;

		var t2d = Resources.Load("images/Localize/" + textMat.mainTexture.name + LocalStrings.LANG_EXT) as Texture2D;
		if (t2d != null) {
			textMat.mainTexture = t2d;
		}

		text.GetComponent<Renderer>().material = textMat;

		if (moveStrikeDist > 0)
		{
			startPosition = transform.position;
			// Longer strikes take longer: distances up to 80 give a tween factor of 0, distances
			// of 380 and above give 1, and 230 gives (230 - 80) / 300 = 0.5.
			moveStrikeTime = TweenFunc.linear(0.15f, 0.4f, Mathf.Clamp01((moveStrikeDist - 80) / 300));
		}
	}
	
	Vector3 startPosition = Vector3.zero;

	// Update is called once per frame
	protected void Update ()
	{
		var r = elapsed / 0.7f;
		if (r > 1) {
			r = 1;
		}

		// While a move is pending, Update returns early, so elapsed stays at 0 and the text, blast
		// and arrows wait until the object reaches GoToPosition.
		if (moveStrikeTime > 0)
		{
			moveTime += Time.deltaTime;
			r = Mathf.Clamp01(moveTime / moveStrikeTime);
			
			transform.position = Vector3.Lerp(startPosition, 
				GoToPosition, TweenFunc.easeInQuad(0, 1, r));

			if (r >= 1) {
				moveStrikeTime = 0;
			}

			return;
		}

		if (elapsed < 3.0f) {

			if (r > 1) {
				textCol.a = 0.5f + (Mathf.Abs(Mathf.Cos((elapsed - 0.7f) * 5f)) * 0.5f);
			} else {
				textCol.a = r;
			}

			textMat.color = textCol;

			// Scale runs in three phases: from 0.2 up to twice the rest size by 0.7 s, back down
			// to the rest size by 1.2 s, then a 20% wobble until the fade-out starts at 3 s.
			if (elapsed <= 0.7f) {
				text.transform.localScale = Vector3.Lerp(Vector3.one * 0.2f, tscale * 2f, TweenFunc.easeOutQuad(0, 1, r));
			} else if (elapsed <= 1.2f) {
				r = Mathf.Clamp01((elapsed - 0.7f) / 0.5f);
				text.transform.localScale = Vector3.Lerp(tscale * 2f, tscale, TweenFunc.easeInQuad(0, 1, r));
			} else {
				text.transform.localScale = tscale + (tscale * (-Mathf.Sin((elapsed - 1.2f) * 10f) * 0.2f));
			}

			if (GameCurrentData.SceneID == 1) {
				textRot.rotation = HomeMain.home.cam3d.transform.rotation;
			} else if (GameCurrentData.SceneID == 4) {
				textRot.rotation = ReplayMain.replay.cam3d.transform.rotation;
			}

		} else {
			r = Mathf.Clamp01((elapsed - 3.0f) / 0.5f);
			textCol.a = 1 - r;
			textMat.color = textCol;
			text.transform.localScale = Vector3.Lerp(tscale, Vector3.zero, TweenFunc.easeOutBounce(0, 1, r));

			if (GameCurrentData.SceneID == 1) {
				textRot.rotation = HomeMain.home.cam3d.transform.rotation;
			} else if (GameCurrentData.SceneID == 4) {
				textRot.rotation = ReplayMain.replay.cam3d.transform.rotation;
			}
		}

		if (elapsed > 0.01f && !blastOn && blast != null) {
			blast.SetActive(true);
			blastOn = true;
		}

		if (elapsed > 0.3f && !effectOn) {
			effectOn = true;
			arrowEffect.enabled = true;
		}

		elapsed += Time.deltaTime;

		if (elapsed > 5.0f) {
			Destroy(gameObject);
		}
	}

	public Transform textRot;

	public GameObject blast;
	public GameObject text;
	public GameObject electric;
	public ArrowPushEffect arrowEffect;

	public float moveStrikeDist;
	public Vector3 GoToPosition;
	public float moveStrikeTime;
	public float moveTime;

	protected float elapsed;
	private Material textMat;
	private Color textCol;
	protected Vector3 tscale;

	private bool blastOn;
	protected bool effectOn;
}
