/*
 * Plays an enemy unit's death. Each unit image gets a copy of its material carrying the given
 * picture, a CutMesh split by nCuts and a start position, and then Proc steps through stages
 * counted by work and timed by elap. The images slide in from 200 units to the left while fading
 * in, pause, show the effect object with a sound request, split apart at the cut, drift back while
 * fading out, and the object then destroys itself. InitTest repeats Init's setup with the parent
 * at the origin.
 */
using UnityEngine;

public class EnemyDie : UnitDie
{
	public CutMesh[] unit_mesh;
	
	public Vector3[] CutFrom;
	public Vector3[] CutTo;

	int nCuts = 1;
	float scaleTo = 125.0f;

	/// <summary>
	/// Differs from Init in that the parent sits at the origin, no margin offset is applied, and
	/// the images start at FromStart scaled to 125.
	/// </summary>
	public void InitTest(int charid, CHAR_SIDE si, Texture picture)
	{
		side = si;
		CharID = charid;

		transform.position = new Vector3(0, 0, 0);
		tx = -300;
		ty = -100;
		FromStart = new Vector3(tx - 200, ty, -5);
		ToStart = new Vector3(tx, ty, -5);

		unit_mesh = new CutMesh[unit_img.Length];
		unit_img_m = new Material[unit_img.Length];

		for (int i = 0; i < unit_img.Length; ++ i) {
			unit_mesh[i] = unit_img[i].GetComponent<CutMesh>();
			Material m = new Material(unit_mesh[i].mat);
			m.mainTexture = picture;
			unit_mesh[i].mat = m;
			unit_mesh[i].Init(nCuts);

			unit_img_m[i] = m;
			m.color = new Color(0.5f, 0.5f, 0.5f, 0);
			unit_img[i].transform.localPosition = FromStart;
			unit_img[i].transform.localScale = Vector3.one * scaleTo;
		}

		CutFrom = new Vector3[nCuts];
		CutTo = new Vector3[nCuts];
		for (int i = 0; i < nCuts; ++ i) {
			// Each cut uses the cutline pair at indexes 2 + 2i and 3 + 2i, so with one cut the
			// mesh needs at least four cutlines; z is set to -2 for both ends.
			CutFrom[i] = unit_mesh[0].cutlines[2 + (i * 2)];
			CutTo[i] = unit_mesh[0].cutlines[2 + (i * 2 + 1)];
			CutFrom[i].z = -2;
			CutTo[i].z = -2;
		}

		effect.transform.localPosition = new Vector3(tx, ty, -50);
		effect.SetActive(false);
	}

	public override void Init(int charid, CHAR_SIDE si, Vector3 worldPos, Texture picture)
	{
		side = si;
		CharID = charid;

		// The parent is moved to x -2000, and the images are laid out relative to it at tx shifted
		// by BaseMain.MarginAdd.
		transform.position = new Vector3(-2000, 0, 0);
		tx = -300 - BaseMain.MarginAdd;
		ty = -100;
		FromStart = new Vector3(tx - 200, ty, -5);
		ToStart = new Vector3(tx, ty, -5);

		unit_mesh = new CutMesh[unit_img.Length];
		unit_img_m = new Material[unit_img.Length];

		for (int i = 0; i < unit_img.Length; ++ i) {
			unit_mesh[i] = unit_img[i].GetComponent<CutMesh>();
			Material m = new Material(unit_mesh[i].mat);
			m.mainTexture = picture;
			unit_mesh[i].mat = m;
			unit_mesh[i].Init(nCuts);

			unit_img_m[i] = m;
			m.color = new Color(0.5f, 0.5f, 0.5f, 0);
			unit_img[i].transform.localPosition = new Vector3(tx, ty, -5);
		}

		CutFrom = new Vector3[nCuts];
		CutTo = new Vector3[nCuts];
		for (int i = 0; i < nCuts; ++ i) {
			CutFrom[i] = unit_mesh[0].cutlines[2 + (i * 2)];
			CutTo[i] = unit_mesh[0].cutlines[2 + (i * 2 + 1)];
			CutFrom[i].z = -2;
			CutTo[i].z = -2;
		}

		effect.transform.localPosition = new Vector3(tx, ty, -50);
		effect.SetActive(false);
	}

	protected override void Proc()
	{
		float dt = Time.deltaTime;
		float r, r2;

		switch(work)
		{
		case 0:
			++ work;
				elap = 0;
			break;

		case 1:
			// Stage 1 slides every image from FromStart to ToStart and fades its alpha in, both
			// over 0.5 s.
			r = Mathf.Clamp01(elap / 0.5f);

			for (int i = 0; i < unit_img.Length; ++ i) {
				unit_img[i].transform.localPosition = Vector3.Lerp(FromStart, ToStart, TweenFunc.easeOutQuad(0, 1, r));
				unit_img_m[i].color = new Color(0.5f, 0.5f, 0.5f, 
					TweenFunc.easeInSine(0, 1, r));
			}

			if (r >= 1) {
				++ work;
				elap = 0;
			}
			break;

		case 2:
			// After a 0.05 s pause, the effect object is shown and sound 86 is requested exactly
			// once, since work moves on in the same call.
			r = Mathf.Clamp01(elap / 0.05f);

			if (r >= 1) {
				++ work;
				elap = 0;
				effect.SetActive(true);
				csound.SeReq(86);
			}
			break;

		case 3:
			r = Mathf.Clamp01(elap / 0.2f);

			if (r >= 1) {
				++ work;
				elap = 0;
			}
			break;
		
		case 4:
			r = Mathf.Clamp01(elap / 0.5f);

			for (int i = 0; i < unit_img.Length; ++ i) {
				// leftLower flips the direction, so the first and last quads always move apart
				// along opposite diagonals, 0.2 sideways and 0.24 vertically.
				int colSw = unit_mesh[i].leftLower ? -1 : 1;
				unit_mesh[i].quads[0].transform.localPosition = Vector3.Lerp(
					Vector3.zero, new Vector3(0.2f * colSw, -0.24f, 0), TweenFunc.easeOutSine(0, 1, r));
				unit_mesh[i].quads[unit_mesh[i].lastIx].transform.localPosition = Vector3.Lerp(
					Vector3.zero, new Vector3(0.2f * -colSw, 0.24f, 0), TweenFunc.easeOutSine(0, 1, r));
			}

			if (r >= 1) {
				++ work;
				elap = 0;
			}
			break;

		case 5:
			// The fade waits 0.3 s, then runs for 0.8 s, and the stage ends when the fade
			// completes at elap 1.1 s. The quads return on the slower r2, which reaches only 1.1 /
			// 2.8 ≈ 0.39 by then.
			r = Mathf.Clamp01((elap - 0.3f) / 0.8f);
			r2 = Mathf.Clamp01(elap / 2.8f);

			for (int i = 0; i < unit_img.Length; ++ i) {
				int colSw = unit_mesh[i].leftLower ? -1 : 1;
				unit_mesh[i].quads[0].transform.localPosition = Vector3.Lerp(
					Vector3.zero, new Vector3(0.2f * colSw, -0.24f, 0), 
					TweenFunc.easeOutSine(1, 0, r2));
				unit_mesh[i].quads[unit_mesh[i].lastIx].transform.localPosition = Vector3.Lerp(
					Vector3.zero, new Vector3(0.2f * -colSw, 0.24f, 0), 
					TweenFunc.easeOutSine(1, 0, r2));
				Material m = unit_img_m[i];
				Color mc = Color.Lerp(new Color(0.5f, 0.5f, 0.5f, 0),
				                                     new Color(0.5f, 0.5f, 0.5f, 1f),
				                                     TweenFunc.easeInSine(1, 0, r));
				unit_img_m[i].color = mc;
				m.color = mc;
			}

			if (r >= 1) {
				++ work;
			}
			break;

		case 6:
			// work is advanced to 7, which matches no case, so any later Proc call before removal
			// does nothing but add to elap.
			Destroy(gameObject);
			++ work;
			break;
		}

		elap += dt;
	}
}
