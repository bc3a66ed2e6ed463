/*
 * Wave settings: start delay, character entries with their sides and levels, and formation rows
 * and spacing.
 */
using UnityEngine;

public class StageWave : MonoBehaviour
{
	public float wave_delay;
	public string[] chars;
	public CHAR_SIDE[] side;
	public int[] level;
	public bool waveStarted = false;
	
	public int rows = 1;
	public float xSpacing = 25.0f;
	public float ySpacing = 50.0f;
}
