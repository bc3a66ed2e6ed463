/*
 * Advances the attached ParticleSystem by a fixed 0.02 seconds per frame, ignoring Time.deltaTime.
 */
using UnityEngine;

public class ParticleDoTime : MonoBehaviour
{
	private ParticleSystem ps;
	private float faket = 0;
	private void Start()
	{
		ps = GetComponent<ParticleSystem>();
	}
	private void Update()
	{
		faket += 0.02f;
		if( ps != null ) ps.Simulate(faket);
	}
}
