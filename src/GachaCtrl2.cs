using UnityEngine;

/// <summary>
/// Plays the summon animation of the gacha screen. isFinished turns true once it has run for
/// duration seconds after init.
/// </summary>
public class GachaCtrl2 : MonoBehaviour
{
	public float duration = 3f;
	public bool isFinished;

	bool isPlaying;
	float elap;

	public void init()
	{
		elap = 0f;
		isFinished = false;
		isPlaying = true;
	}

	void Update()
	{
		if (!isPlaying) {
			return;
		}
		elap += Time.deltaTime;
		if (elap >= duration) {
			isPlaying = false;
			isFinished = true;
		}
	}
}
