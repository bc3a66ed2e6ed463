using UnityEngine;
using System;

/// <summary>
/// A gauge that fills by itself: the value grows by secRatio a second from MinValue towards
/// MaxValue (unless countStop), and doOnTimerEnd is called once when it is full. The bar and the
/// label are redrawn every interval seconds. The label shows value/MaxValue, both divided by
/// showDiv, or the time left when showDiv is 0.
/// </summary>
public class xUITimerGauge : MonoBehaviour
{
	public GameObject bar;
	public GameObject bar2;
	public shadowText label;

	public float MaxValue = 100f;
	public float MinValue = 0f;
	public float secRatio = 1f;
	public float interval = 1f;
	public int showDiv;
	public bool countStop;

	public Action doOnTimerEnd;

	float value;
	float value2;
	float redraw;
	bool ended;

	public void Init(float max)
	{
		MaxValue = max;
		InitValue(MinValue);
	}

	/// <summary>Starts counting from v.</summary>
	public void InitValue(float v)
	{
		value = Mathf.Clamp(v, MinValue, MaxValue);
		ended = false;
		Redraw();
	}

	public void SetValue(float v)
	{
		value = Mathf.Clamp(v, MinValue, MaxValue);
		Redraw();
	}

	/// <summary>A second value shown behind the first, such as what a cost would take away.</summary>
	public void SetValue2(float v)
	{
		value2 = Mathf.Clamp(v, MinValue, MaxValue);
		Redraw();
	}

	public float GetValue()
	{
		return value;
	}

	void Update()
	{
		if (!countStop && value < MaxValue) {
			value = Mathf.Min(MaxValue, value + secRatio * Time.deltaTime);
			redraw -= Time.deltaTime;
			if (redraw <= 0f || value >= MaxValue) {
				Redraw();
			}
		}
		if (value >= MaxValue && !ended) {
			ended = true;
			if (doOnTimerEnd != null) {
				doOnTimerEnd();
			}
		}
	}

	void Redraw()
	{
		redraw = interval;
		ShowBar(bar, value);
		ShowBar(bar2, value2);
		UpdateText();
	}

	void ShowBar(GameObject b, float v)
	{
		if (b == null) {
			return;
		}
		float r = MaxValue > MinValue ? Mathf.Clamp01((v - MinValue) / (MaxValue - MinValue)) : 1f;
		Vector3 s = b.transform.localScale;
		s.x = r;
		b.transform.localScale = s;
	}

	public void UpdateText()
	{
		if (label == null) {
			return;
		}
		if (showDiv > 0) {
			label.SetText((int)(value / showDiv) + "/" + (int)(MaxValue / showDiv));
		} else {
			float left = secRatio > 0f ? (MaxValue - value) / secRatio : 0f;
			label.SetText(xUtil.GetTimeRemainString(Mathf.CeilToInt(left)));
		}
	}
}
