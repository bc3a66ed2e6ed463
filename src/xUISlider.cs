using UnityEngine;
using System;

/// <summary>
/// A horizontal slider between minValue and maxValue (never past limit). Dragging the finger along
/// it sets the value and reports it to OnSliderChanged; lifting the finger reports it to
/// OnSliderUp.
/// </summary>
public class xUISlider : xUITouchable
{
	public float minValue = 0f;
	public float maxValue = 100f;
	public float limit = float.MaxValue;
	public float value;
	/// <summary>The length of the bar in GUI units, centred on the slider.</summary>
	public float barWidth = 200f;
	public GameObject knob;

	public Action<float> OnSliderChanged;
	public Action<float> OnSliderUp;

	bool held;

	// A new range starts free of the previous limit.
	public void ResetMinMax(float min, float max)
	{
		minValue = min;
		maxValue = max;
		limit = float.MaxValue;
		SetValue(value, false);
	}

	public void SetLimit(float l)
	{
		limit = l;
		SetValue(value, false);
	}

	/// <summary>Sets the value (and the knob) and reports it.</summary>
	public void InitValue(float v)
	{
		SetValue(v, true);
	}

	// A new range or limit only clamps the value; it is not reported.
	void SetValue(float v, bool report)
	{
		value = Mathf.Clamp(v, minValue, Mathf.Min(maxValue, limit));
		if (knob != null) {
			float r = maxValue > minValue ? (value - minValue) / (maxValue - minValue) : 0f;
			Vector3 lp = knob.transform.localPosition;
			lp.x = (r - 0.5f) * barWidth;
			knob.transform.localPosition = lp;
		}
		if (report && OnSliderChanged != null) {
			OnSliderChanged(value);
		}
	}

	void SetFromScreen(Vector2 p)
	{
		Camera cam = (xUIBase.inst != null && xUIBase.inst.guicamera != null) ? xUIBase.inst.guicamera : Camera.main;
		if (cam == null) {
			return;
		}
		Vector3 local = transform.InverseTransformPoint(cam.ScreenPointToRay(p).origin);
		float r = barWidth > 0f ? Mathf.Clamp01(local.x / barWidth + 0.5f) : 0f;
		SetValue(minValue + (maxValue - minValue) * r, true);
	}

	public override void OnTouchDown(int index, Vector2 p)
	{
		base.OnTouchDown(index, p);
		held = true;
		SetFromScreen(p);
	}

	public override void OnTouchMove(int index, Vector2 p)
	{
		base.OnTouchMove(index, p);
		if (held) {
			SetFromScreen(p);
		}
	}

	public override void OnTouchUp(int index, Vector2 p, TapType ty)
	{
		base.OnTouchUp(index, p, ty);
		if (held) {
			held = false;
			if (OnSliderUp != null) {
				OnSliderUp(value);
			}
		}
	}
}
