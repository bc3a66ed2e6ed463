/*
 * Loops a staggered arrow animation in which each arrow starts 0.2 s after the previous one, grows
 * in over 0.12 s, slides 50 units left over 0.5 s and blends from its ecols colour to its scols
 * colour, with the cycle restarting every 0.9 s.
 */
using UnityEngine;

public class ArrowPushEffect : MonoBehaviour
{
	void Start()
	{
		aN = arrows.Length;
		for (int i = 0; i < aN; ++ i) {
			arrows[i].gameObject.SetActive(true);
		}
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		dt = Time.deltaTime;

		for (int i = 0; i < aN; ++ i) {
			// Negative times clamp to zero, which keeps later arrows at scale 0 until their turn.
			float ar = elap - (i * 0.2f);
			PushArrow(i, ar);
		}

		elap += dt;
		if (elap > 0.9f) {
			elap = 0;
		}
	}

	void PushArrow(int ix, float t)
	{
		Transform ar = arrows[ix].transform;

		float r = t / 0.5f;
		if (r > 1) r = 1;
		if (r < 0) r = 0;

		float r2 = Mathf.Clamp01(t / 0.12f);
		
		ar.transform.localScale = Vector3.one * r2;
		ar.transform.localPosition = Vector3.Lerp(
			Vector3.up * 5f, 
			Vector3.up * 5f - Vector3.right * 50f, 
			TweenFunc.easeOutSine(0, 1, r));

		arrows[ix].color = Color.Lerp(ecols[ix], scols[ix], r);
	}
	
	public exSprite[] arrows;
	public GameObject arrowRoot;
	public Color[] scols;
	public Color[] ecols;
	
	private float elap;
	private float dt;
	private int aN;
}
