// Blank stand-ins for the missing scenes, prefabs and art: a placeholder GameObject answers what the scripts ask of it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Placeholders
	{
		static Dictionary<(Type, string), Type> resolved = new Dictionary<(Type, string), Type>();
		static List<Type> componentTypes;

		internal static GameObject Make(string name, bool asset)
		{
			GameObject go = new GameObject(name);
			go.placeholder = true;
			go.placeholderName = name;
			go.placeholderChain = new List<Type>();
			go.isAsset = asset;
			return go;
		}

		static GameObject MakeChild(GameObject parent, string name, List<Type> chain)
		{
			GameObject go = new GameObject(name);
			go.placeholder = true;
			go.placeholderName = name;
			go.placeholderChain = chain;
			go.tr.SetParent(parent.tr, false);
			return go;
		}

		// A missing child of a placeholder: made along the path.
		internal static Transform MakeChildPath(Transform t, string path)
		{
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = t.FindExisting(part);
				if (next == null) next = MakeChild(t.go, part, new List<Type>(t.go.placeholderChain ?? new List<Type>())).tr;
				t = next;
			}
			return t;
		}

		// The component that a placeholder asked for a type it lacks gets.
		internal static Component AddFor(GameObject go, Type type)
		{
			if (EngineLoop.placeholderLacks != null && EngineLoop.placeholderLacks(go, type)) return null;
			string name = go.placeholderName ?? go.name;
			string alias;
			if (EngineLoop.placeholderAliases.TryGetValue(name, out alias)) name = alias;
			Type t = Resolve(type, name);
			if (t == null || (EngineLoop.neverOnPlaceholder != null && EngineLoop.neverOnPlaceholder(t))) return null;
			return go.AddComponent(t);
		}

		// The type itself, or its subclass whose name ends with the placeholder's name.
		internal static Type Resolve(Type type, string name)
		{
			Type found;
			if (resolved.TryGetValue((type, name), out found)) return found;
			found = null;
			if (!string.IsNullOrEmpty(name))
			{
				foreach (Type t in ComponentTypes())
				{
					if (!type.IsAssignableFrom(t) || !t.Name.EndsWith(name, StringComparison.Ordinal)) continue;
					if (found == null || t.Name.Length < found.Name.Length) found = t;
				}
			}
			if (found == null && !type.IsAbstract && !type.IsInterface && typeof(Component).IsAssignableFrom(type)
				&& type != typeof(Component) && type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(Transform))
				found = type;
			resolved[(type, name)] = found;
			return found;
		}

		static List<Type> ComponentTypes()
		{
			if (componentTypes != null) return componentTypes;
			componentTypes = new List<Type>();
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
					if (t != null && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(Component).IsAssignableFrom(t) && t != typeof(Transform))
						componentTypes.Add(t);
			}
			return componentTypes;
		}

		// Fills the null serialized fields of a script added to a placeholder, as the missing asset would have held them.
		internal static void Fill(Component c)
		{
			GameObject go = c.go;
			List<Type> chain = new List<Type>(go.placeholderChain ?? new List<Type>());
			chain.Add(c.GetType());
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!Cloner.IsSerialized(f) || f.GetValue(c) != null) continue;
					if (EngineLoop.leaveEmpty != null && EngineLoop.leaveEmpty(f)) continue;
					Type ft = f.FieldType;
					if (ft.IsArray)
					{
						int n;
						if (!EngineLoop.arrayLengths.TryGetValue(t.Name + "." + f.Name, out n)) n = 1;
						Array a = Array.CreateInstance(ft.GetElementType(), n);
						for (int i = 0; i < n; i++)
						{
							object v = MakeValue(ft.GetElementType(), go, i == 0 ? f.Name : f.Name + i, chain);
							if (v == null) break;
							a.SetValue(v, i);
						}
						if (n > 0 && a.GetValue(0) == null) continue;
						f.SetValue(c, a);
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						object v = MakeValue(ft.GetGenericArguments()[0], go, f.Name, chain);
						if (v == null) continue;
						IList list = (IList)Activator.CreateInstance(ft);
						list.Add(v);
						f.SetValue(c, list);
					}
					else
					{
						object v = MakeValue(ft, go, f.Name, chain);
						if (v != null) f.SetValue(c, v);
					}
				}
			}
		}

		static object MakeValue(Type ft, GameObject owner, string name, List<Type> chain)
		{
			if (ft == typeof(GameObject)) return MakeChild(owner, name, chain);
			if (ft == typeof(Transform)) return MakeChild(owner, name, chain).tr;
			if (typeof(Component).IsAssignableFrom(ft))
			{
				Type r = Resolve(ft, name);
				if (r == null || chain.Contains(r) || (EngineLoop.neverOnPlaceholder != null && EngineLoop.neverOnPlaceholder(r))) return null;
				return MakeChild(owner, name, chain).AddComponent(r);
			}
			if (typeof(Material).IsAssignableFrom(ft) || typeof(Texture).IsAssignableFrom(ft)) return CreateBlank(ft, name);
			return null;
		}

		// A blank engine object of the asked type (a concrete subclass for an abstract one).
		internal static Object CreateBlank(Type type, string name)
		{
			if (type.IsAbstract)
			{
				Type concrete = null;
				foreach (Type t in typeof(Object).Assembly.GetTypes())
					if (!t.IsAbstract && type.IsAssignableFrom(t) && (concrete == null || t.Name.Length < concrete.Name.Length)) concrete = t;
				if (concrete == null) return null;
				type = concrete;
			}
			Object o;
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				o = (Object)Activator.CreateInstance(type, true);
			}
			else
			{
				o = (Object)RuntimeHelpers.GetUninitializedObject(type);
				o.instanceId = Object.NewId();
				EngineLoop.RegisterOther(o);
			}
			o.name = name;
			return o;
		}
	}
}
