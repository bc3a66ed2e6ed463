using UnityEngine;

/// <summary>
/// Effect that shows an amount (gold or ore collected, a level reached, loot from a destroyed
/// bonus building): it rises, fades its numbers in the last half second and destroys itself.
/// </summary>
public class NumberAndEffect : MonoBehaviour
{
	public TexNumber numberTex;
	public TexNumber numberTex2;
	public shadowText text;

	public float lifeTime = 2f;
	public float riseSpeed = 50f;

	float elap;

	void Update()
	{
		elap += Time.deltaTime;
		if (elap >= lifeTime) {
			Destroy(gameObject);
			return;
		}
		transform.position += Vector3.up * riseSpeed * Time.deltaTime;

		float fade = lifeTime - elap;
		if (fade < 0.5f) {
			// TexNumber makes its material in Start, which has run by now.
			float a = fade / 0.5f;
			if (numberTex != null) {
				numberTex.SetMaterialAlpha(a);
			}
			if (numberTex2 != null) {
				numberTex2.SetMaterialAlpha(a);
			}
		}
	}
}
