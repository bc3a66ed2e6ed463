/*
 * Pulses a renderer's alpha between low and high using the absolute sine of elapsed time times
 * spd. It works on a private copy of the shared material, so other objects that use that material
 * keep their colour.
 */
using UnityEngine;

public class AlphaBlinkMaterial : MonoBehaviour {

	Material m;
	Color col;
	float elap = 0;
	public float spd = 5;
	public bool enabled = true;
	
	public float low = 0;
	public float high = 1.0f;
	float add = 1;

	Renderer r;

	void Start () {
		m = new Material(GetComponent<Renderer>().sharedMaterial);
		r = GetComponent<Renderer>();
		r.material = m;
		col = m.color;
		add = high-low;
	}
	
	void Update () {
		float t0 = Time.deltaTime;
		if (t0 <= 0.0f)
			t0 = 0.02f;
		
		elap += t0;
		col.a = Mathf.Sin (elap * spd);
		
		if (col.a < 0)
			col.a = -col.a;
		// For example, with low 0.2 and high 1, add is 0.8, so a sine value of 0.5 gives an alpha
		// of 0.6.
		col.a = low + col.a * add;
		
		m.color = col;
		r.material = m;
	}
}
