// Stand-in for UnityEngine.MonoBehaviour: the base of the game's scripts; messages by name, coroutines, Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
	/// <summary>
	/// Every coroutine and Invoke call goes to EngineLoop with this script as owner. A coroutine
	/// started by name is looked up through Messages and registered under that name.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool onEnabled;
		internal bool started;
		internal bool startPending;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Messages.CallForEnumerator(this, methodName, value);
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			EngineLoop.StopCoroutines(this, methodName, null, null);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineLoop.StopCoroutines(this, null, routine, null);
		}

		public void StopCoroutine(Coroutine routine)
		{
			EngineLoop.StopCoroutines(this, null, null, routine);
		}

		public void StopAllCoroutines()
		{
			EngineLoop.StopCoroutines(this, null, null, null);
		}

		public void Invoke(string methodName, float time)
		{
			EngineLoop.AddInvoke(this, methodName, time, -1f);
		}

	}
}
