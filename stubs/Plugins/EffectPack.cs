// Stand-in for the projectile effect pack: a homing projectile that reaches its target after its flight and tells who listens.
using System;
using UnityEngine;

public class CollisionInfo : EventArgs
{
}

public class EffectSettings : MonoBehaviour
{
	public GameObject Target;
	public bool IsHomingMove;
	public float MoveDistance;

	public event EventHandler<CollisionInfo> CollisionEnter;

	internal void OnCollision()
	{
		if (CollisionEnter != null)
		{
			CollisionEnter(this, new CollisionInfo());
		}
	}
}

// On the projectile's "Core" child: flies the distance its EffectSettings holds, then hits.
public class ProjectileCollisionBehaviourEx : MonoBehaviour
{
	// Units a second; nothing is drawn, so only the time to arrive matters.
	const float flightSpeed = 1000f;

	EffectSettings settings;
	float flown;
	bool flying;

	// Starts a new flight, as the effect is fired again.
	public void Refresh()
	{
		// GetComponents, which unlike GetComponent adds nothing to a placeholder on the way up.
		settings = null;
		for (Transform t = transform; t != null && settings == null; t = t.parent)
		{
			EffectSettings[] found = t.GetComponents<EffectSettings>();
			if (found.Length > 0)
			{
				settings = found[0];
			}
		}
		flown = 0f;
		flying = settings != null;
	}

	void Update()
	{
		if (!flying)
		{
			return;
		}
		flown += flightSpeed * Time.deltaTime;
		if (flown >= settings.MoveDistance)
		{
			flying = false;
			settings.OnCollision();
		}
	}
}
