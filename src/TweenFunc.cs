/*
 * Easing curves that turn a progress t into a value between start and end; each function is
 * standalone, and UnitDie drives its slide-in with easeOutQuad and its fade-in with easeInSine.
 */
using UnityEngine;

/// <summary>
/// Easing curves: each goes from start to end as t runs from 0 to 1.
/// </summary>
public class TweenFunc
{
	public static float linear(float start, float end, float t)
	{
		// Does not clamp t, so t outside 0..1 extrapolates past start or end.
		return start + (end - start) * t;
	}

	public static float spring(float start, float end, float t)
	{
		// The only curve besides easeOutElastic that guards its range; it overshoots end and
		// settles back to exactly end at t = 1.
		t = Mathf.Clamp01(t);
		t = (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + (1.2f * (1f - t)));
		return start + (end - start) * t;
	}

	public static float easeInQuad(float start, float end, float t)
	{
		end -= start;
		return end * t * t + start;
	}

	public static float easeOutQuad(float start, float end, float t)
	{
		end -= start;
		return -end * t * (t - 2f) + start;
	}

	public static float easeInOutQuad(float start, float end, float t)
	{
		// The first half runs easeInQuad up to the midpoint, and the second mirrors it; at t = 0.5
		// both branches give start + (end - start) / 2.
		t *= 2f;
		end -= start;
		if (t < 1f) {
			return end / 2f * t * t + start;
		}
		t--;
		return -end / 2f * (t * (t - 2f) - 1f) + start;
	}

	public static float easeInCubic(float start, float end, float t)
	{
		end -= start;
		return end * t * t * t + start;
	}

	public static float easeOutCubic(float start, float end, float t)
	{
		t--;
		end -= start;
		return end * (t * t * t + 1f) + start;
	}

	public static float easeInSine(float start, float end, float t)
	{
		end -= start;
		return -end * Mathf.Cos(t * (Mathf.PI / 2f)) + end + start;
	}

	public static float easeOutSine(float start, float end, float t)
	{
		end -= start;
		return end * Mathf.Sin(t * (Mathf.PI / 2f)) + start;
	}

	public static float easeInOutSine(float start, float end, float t)
	{
		end -= start;
		return -end / 2f * (Mathf.Cos(Mathf.PI * t) - 1f) + start;
	}

	public static float easeInCirc(float start, float end, float t)
	{
		end -= start;
		return -end * (Mathf.Sqrt(1f - t * t) - 1f) + start;
	}

	public static float easeOutCirc(float start, float end, float t)
	{
		t--;
		end -= start;
		return end * Mathf.Sqrt(1f - t * t) + start;
	}

	public static float easeInBack(float start, float end, float t)
	{
		end -= start;
		const float s = 1.70158f;
		// Dips below start before rising: at t = 0.5 the factor is about -0.088.
		return end * t * t * ((s + 1f) * t - s) + start;
	}

	public static float easeOutBounce(float start, float end, float t)
	{
		end -= start;
		// Four parabolas that each touch end at their borders and sag to 0.75, 0.9375 and 0.984375
		// of the way in the middle; t = 0.6 gives 0.7725.
		if (t < 1f / 2.75f) {
			return end * (7.5625f * t * t) + start;
		} else if (t < 2f / 2.75f) {
			t -= 1.5f / 2.75f;
			return end * (7.5625f * t * t + 0.75f) + start;
		} else if (t < 2.5f / 2.75f) {
			t -= 2.25f / 2.75f;
			return end * (7.5625f * t * t + 0.9375f) + start;
		}
		t -= 2.625f / 2.75f;
		return end * (7.5625f * t * t + 0.984375f) + start;
	}

	public static float easeOutElastic(float start, float end, float t)
	{
		end -= start;
		// The ends are returned exactly, because the decaying sine only comes near end.
		if (t <= 0f) {
			return start;
		}
		if (t >= 1f) {
			return start + end;
		}
		const float p = 0.3f;
		float s = p / 4f;
		return end * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * (2f * Mathf.PI) / p) + end + start;
	}
}
