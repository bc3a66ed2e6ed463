/*
 * Pulses an exSprite's alpha every frame, taking the absolute sine of elapsed time times spd,
 * scaling it into the low to high range and committing it to the sprite.
 */
using UnityEngine;

public class AlphaBlink : MonoBehaviour {

	exSprite spr;
	Color col;
	float elap = 0;
	public float spd = 5;
	public bool enabled = true;
	
	public float low = 0;
	public float high = 1.0f;
	float add = 1;

	void Start () {
		spr = GetComponent<exSprite>();
		col = spr.color;
		add = high-low;
	}
	
	void Update () {
		float t0 = Time.deltaTime;
		// A zero or negative frame time is replaced by 0.02 seconds, so the pulse keeps moving.
		if (t0 <= 0.0f)
			t0 = 0.02f;
		
		elap += t0;
		col.a = Mathf.Sin (elap * spd);
		
		if (col.a < 0)
			col.a = -col.a;
		col.a = low + col.a * add;
		
		spr.color = col;
		spr.Commit ();
	}
}
