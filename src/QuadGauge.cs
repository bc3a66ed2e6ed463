/*
 * Scales the col bar's X to the share of VALUE between MIN and MAX and shifts it so its left edge
 * stays at left - g_width/2; Init must set the range first.
 */
using UnityEngine;

public class QuadGauge : MonoBehaviour {

	public GameObject col;
	public GameObject waku;
	public float g_width;
	public float g_ht;
	public float MIN;
	public float MAX;
	public float VALUE;
	public float RANGE;
	public float left =8.63f;
	void Start () {
	
	}

	public void Init(float min, float max)
	{
		MIN = min;
		MAX = max;
		RANGE = MAX - MIN;
	}

	public void SetValue(float v)
	{
		VALUE = v;
		float normalized = (VALUE - MIN) / RANGE;
		float width_ = g_width * normalized;
   		col.transform.localScale = new Vector3 ( width_, g_ht, 1);
		col.transform.localPosition = new Vector3(left - (g_width-width_)/2,0,0.4f);
	}
}
