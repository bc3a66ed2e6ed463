// Stand-in for UnityEngine.ParticleSystem: keeps its settings, playback time and play state; no particle is made.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		// Unity's defaults for a new system.
		public float duration = 5f;
		public float startDelay;
		public float startLifetime = 5f;
		public float startSize = 1f;
		public float startRotation;
		public bool enableEmission = true;
		public float time;
		bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		public void Play()
		{
			playing = true;
		}

		public void Stop()
		{
			playing = false;
		}

		// Removes the live particles; there are none.
		public void Clear()
		{
		}

		// Runs the system from the start for t seconds and leaves it paused there.
		public void Simulate(float t)
		{
			time = t;
			playing = false;
		}
	}
}
