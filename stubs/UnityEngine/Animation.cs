// Stand-in for UnityEngine.Animation (legacy): keeps its clip states and runs their clocks; no pose is sampled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class Animation : Behaviour, IEnumerable
	{
		// The length a blank clip of a missing asset plays for.
		const float BlankClipLength = 1f;

		List<AnimationState> states = new List<AnimationState>();
		List<string> queued = new List<string>();
		bool filled;
		float lastTime = -1f;

		public AnimationState this[string name]
		{
			get { return Find(name, true); }
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States())
					if (s.playing) return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = Find(name, false);
			return s != null && s.playing;
		}

		// Plays the named clip and stops the others; a clip already playing is not rewound.
		public bool Play(string animation)
		{
			AnimationState s = Find(animation, true);
			if (s == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			queued.Clear();
			foreach (AnimationState o in states)
				if (o != s) o.Halt();
			if (!s.playing) s.time = 0f;
			s.playing = true;
			return true;
		}

		// Nothing is blended: the fade ends at once.
		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		// Plays the clip once the ones now playing have stopped.
		public AnimationState PlayQueued(string animation)
		{
			AnimationState s = Find(animation, true);
			if (s == null) return null;
			if (!isPlaying) Play(animation);
			else queued.Add(animation);
			return s;
		}

		public void Stop()
		{
			queued.Clear();
			foreach (AnimationState s in States()) s.Halt();
		}

		// Applies the current pose; there is none to apply.
		public void Sample()
		{
		}

		public int GetClipCount()
		{
			return States().Count;
		}

		public void RemoveClip(string clipName)
		{
			States().RemoveAll(s => s.name == clipName);
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(States()).GetEnumerator();
		}

		AnimationState Find(string name, bool make)
		{
			foreach (AnimationState s in States())
				if (s.name == name) return s;
			// A missing asset held whatever clip its scripts ask for.
			if (!make || go == null || !go.placeholder || name == null) return null;
			AnimationState added = new AnimationState(this, name, BlankClipLength);
			states.Add(added);
			return added;
		}

		// The states, this animation's own (a clone shares its original's until first use) and with
		// their clocks brought up to the current time.
		List<AnimationState> States()
		{
			for (int i = 0; i < states.Count; i++)
				if (states[i].owner != this) states[i] = states[i].CopyFor(this);
			if (!filled)
			{
				filled = true;
				if (states.Count == 0 && go != null && go.placeholder) FillFromScripts();
			}
			Advance();
			return states;
		}

		// A missing asset's clips, as its scripts number them: ANIM_ID_WALK = 1 makes clip 1 "walk",
		// up to ANIM_ID_MAX.
		void FillFromScripts()
		{
			foreach (Component c in go.components)
			{
				if (!(c is MonoBehaviour)) continue;
				FieldInfo max = null;
				List<FieldInfo> ids = new List<FieldInfo>();
				for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsLiteral || f.FieldType != typeof(int) || !f.Name.StartsWith("ANIM_ID_", StringComparison.Ordinal)) continue;
						if (f.Name == "ANIM_ID_MAX") max = f;
						else ids.Add(f);
					}
				}
				if (max == null) continue;
				int count = (int)max.GetRawConstantValue();
				for (int i = 0; i < count; i++)
				{
					string clip = "clip" + i;
					foreach (FieldInfo f in ids)
					{
						if ((int)f.GetRawConstantValue() != i) continue;
						clip = f.Name.Substring("ANIM_ID_".Length).ToLowerInvariant();
						break;
					}
					states.Add(new AnimationState(this, clip, BlankClipLength));
				}
				return;
			}
		}

		void Advance()
		{
			float now = Time.time;
			float dt = lastTime < 0f ? 0f : now - lastTime;
			lastTime = now;
			if (dt <= 0f || !isActiveAndEnabled) return;
			bool anyPlaying = false;
			float ended = 0f;
			foreach (AnimationState s in states)
			{
				if (!s.playing) continue;
				s.t += dt * s.speed;
				// Once (and Default) stops and rewinds at the end; the other modes play on.
				if ((s.wrapMode == WrapMode.Once || s.wrapMode == WrapMode.Default) && (s.t >= s.length || s.t < 0f))
				{
					if (s.speed > 0f) ended = Math.Max(ended, (s.t - s.length) / s.speed);
					s.Halt();
				}
				else anyPlaying = true;
			}
			if (!anyPlaying && queued.Count > 0)
			{
				string next = queued[0];
				queued.RemoveAt(0);
				foreach (AnimationState s in states)
				{
					if (s.name != next) continue;
					// The queued clip has run since the last one ended.
					s.t = Math.Min(ended, dt) * s.speed;
					s.playing = true;
					break;
				}
			}
		}
	}

	public sealed class AnimationState
	{
		internal Animation owner;
		internal float t;
		internal bool playing;
		readonly string clipName;
		readonly float clipLength;

		public WrapMode wrapMode = WrapMode.Default;
		public float speed = 1f;

		internal AnimationState(Animation owner, string name, float length)
		{
			this.owner = owner;
			clipName = name;
			clipLength = length;
		}

		internal AnimationState CopyFor(Animation newOwner)
		{
			AnimationState s = new AnimationState(newOwner, clipName, clipLength);
			s.t = t;
			s.playing = playing;
			s.wrapMode = wrapMode;
			s.speed = speed;
			return s;
		}

		internal void Halt()
		{
			playing = false;
			t = 0f;
		}

		public string name
		{
			get { return clipName; }
		}

		public float length
		{
			get { return clipLength; }
		}

		// Seconds into the clip; it runs on past the end for looping and clamped modes.
		public float time
		{
			get
			{
				if (owner != null) owner.GetClipCount();
				return t;
			}
			set
			{
				if (owner != null) owner.GetClipCount();
				t = value;
			}
		}
	}

	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}
}
