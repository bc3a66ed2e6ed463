using UnityEngine;

/// <summary>
/// Screen effect shown when a whole squad dies: the unit's picture slides in at the side of its
/// army, holds, fades out and the object is destroyed. EnemyDie cuts the picture instead.
/// </summary>
public class UnitDie : MonoBehaviour
{
	public GameObject[] unit_img;
	public GameObject effect;

	protected Material[] unit_img_m;

	protected CHAR_SIDE side;
	protected int CharID;

	protected int work;
	protected float elap;

	// Picture position and where the slide starts and ends.
	protected float tx, ty;
	protected Vector3 FromStart;
	protected Vector3 ToStart;

	/// <summary>
	/// worldPos is where the squad died; the picture is placed in screen space, so it is not used
	/// here.
	/// </summary>
	public virtual void Init(int charid, CHAR_SIDE si, Vector3 worldPos, Texture picture)
	{
		side = si;
		CharID = charid;

		// Attackers show on the right, mirroring EnemyDie on the left.
		transform.position = new Vector3(-2000, 0, 0);
		tx = 300 + BaseMain.MarginAdd;
		ty = -100;
		FromStart = new Vector3(tx + 200, ty, -5);
		ToStart = new Vector3(tx, ty, -5);

		unit_img_m = new Material[unit_img.Length];
		for (int i = 0; i < unit_img.Length; ++ i) {
			Renderer r = unit_img[i].GetComponent<Renderer>();
			Material m = new Material(r.sharedMaterial);
			m.mainTexture = picture;
			m.color = new Color(0.5f, 0.5f, 0.5f, 0);
			r.material = m;
			unit_img_m[i] = m;
			unit_img[i].transform.localPosition = FromStart;
		}

		if (effect != null) {
			effect.transform.localPosition = new Vector3(tx, ty, -50);
			effect.SetActive(false);
		}
		work = 0;
		elap = 0;
	}

	protected virtual void Update()
	{
		Proc();
	}

	/// <summary>
	/// Steps: slide in 0.5 s, effect and sound, hold 1 s, fade out 0.5 s, destroy.
	/// </summary>
	protected virtual void Proc()
	{
		float r;

		switch (work)
		{
		case 0:
			++ work;
			elap = 0;
			break;

		case 1:
			r = Mathf.Clamp01(elap / 0.5f);
			for (int i = 0; i < unit_img.Length; ++ i) {
				unit_img[i].transform.localPosition = Vector3.Lerp(FromStart, ToStart, TweenFunc.easeOutQuad(0, 1, r));
				unit_img_m[i].color = new Color(0.5f, 0.5f, 0.5f, TweenFunc.easeInSine(0, 1, r));
			}
			if (r >= 1) {
				++ work;
				elap = 0;
				if (effect != null) {
					effect.SetActive(true);
				}
				csound.SeReq(86);
			}
			break;

		case 2:
			if (elap >= 1f) {
				++ work;
				elap = 0;
			}
			break;

		case 3:
			r = Mathf.Clamp01(elap / 0.5f);
			for (int i = 0; i < unit_img.Length; ++ i) {
				unit_img_m[i].color = new Color(0.5f, 0.5f, 0.5f, 1f - r);
			}
			if (r >= 1) {
				++ work;
			}
			break;

		case 4:
			Destroy(gameObject);
			++ work;
			break;
		}

		elap += Time.deltaTime;
	}
}
