// Calls script methods by name through reflection, as Unity does for its messages (private methods too).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Finds each script type's methods of a name once, walking from the type up to but not
	/// including MonoBehaviour, and caches the list per type and name. Pick prefers a one-parameter
	/// method that accepts the value when one is given, and otherwise a parameterless one. Call
	/// invokes the method, logs an exception instead of throwing it, and hands an IEnumerator
	/// result to EngineLoop as a coroutine.
	/// </summary>
	internal static class Messages
	{
		static Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

		// The instance methods of that name with no or one parameter, most derived first.
		static MethodInfo[] Find(Type type, string name)
		{
			MethodInfo[] found;
			if (cache.TryGetValue((type, name), out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
					list.Add(m);
				}
			}
			found = list.ToArray();
			cache[(type, name)] = found;
			return found;
		}

		static MethodInfo Pick(MethodInfo[] methods, object value, bool hasValue)
		{
			MethodInfo noArg = null;
			MethodInfo oneArg = null;
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0)
				{
					if (noArg == null) noArg = m;
				}
				else if (oneArg == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
				{
					oneArg = m;
				}
			}
			if (hasValue && oneArg != null) return oneArg;
			if (noArg != null) return noArg;
			if (oneArg != null) return oneArg;
			foreach (MethodInfo m in methods) return m;
			return null;
		}

		internal static bool Has(MonoBehaviour mb, string name)
		{
			return Find(mb.GetType(), name).Length > 0;
		}

		// Calls the method if the script has it; an exception is logged. Returns whether it was there.
		internal static bool Call(MonoBehaviour mb, string name, object value, bool hasValue)
		{
			MethodInfo m = Pick(Find(mb.GetType(), name), value, hasValue);
			if (m == null) return false;
			object[] args;
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 0) args = null;
			else if (value != null && ps[0].ParameterType.IsInstanceOfType(value)) args = new object[] { value };
			else args = new object[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
			object result;
			try
			{
				result = m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return true;
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return true;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null) EngineLoop.StartCoroutine(mb, routine, name);
			return true;
		}

		internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = Pick(Find(mb.GetType(), name), value, value != null);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			try
			{
				return (IEnumerator)m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		// SendMessage: every active script on the object that has the method gets the call.
		internal static bool SendToObject(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy || go.destroyed) return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				if (Call(mb, name, value, true)) received = true;
			}
			return received;
		}
	}
}
