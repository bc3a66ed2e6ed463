using UnityEngine;

/// <summary>
/// A bar that shows value out of maxValue by the width of its bar part; bar2 shows a second value
/// (a preview of a gain) the same way. With AnimateBar a new value is reached gradually.
/// </summary>
public class xUIGauge : MonoBehaviour
{
	const float ANIM_SPEED = 5f;

	public GameObject bar;
	public GameObject bar2;
	public float maxValue = 100f;
	public float value;
	public float value2;
	public bool AnimateBar = true;

	float target;

	/// <summary>Starts the gauge empty, out of max.</summary>
	public void Init(float max)
	{
		maxValue = max;
		InitValue(0f);
		SetValue2(0f);
	}

	public void SetMaxValue(float max)
	{
		maxValue = max;
		Show();
	}

	/// <summary>Shows the value at once.</summary>
	public void InitValue(float v)
	{
		value = v;
		target = v;
		Show();
	}

	public void SetValue(float v)
	{
		target = v;
		if (!AnimateBar) {
			value = v;
		}
		Show();
	}

	public void SetValue2(float v)
	{
		value2 = v;
		Show();
	}

	protected virtual void Update()
	{
		if (value != target) {
			float step = Mathf.Max(Mathf.Abs(maxValue), 1f) * ANIM_SPEED * Time.deltaTime;
			value = Mathf.Abs(target - value) <= step ? target : value + Mathf.Sign(target - value) * step;
			Show();
		}
	}

	void Show()
	{
		ShowBar(bar, Ratio(value));
		ShowBar(bar2, Ratio(value2));
	}

	float Ratio(float v)
	{
		return maxValue > 0f ? Mathf.Clamp01(v / maxValue) : 0f;
	}

	/// <summary>Sizes a bar part to the ratio; this gauge grows to the right.</summary>
	protected virtual void ShowBar(GameObject b, float r)
	{
		if (b == null) {
			return;
		}
		Vector3 s = b.transform.localScale;
		s.x = r;
		b.transform.localScale = s;
	}
}
