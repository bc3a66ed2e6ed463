// Object.Instantiate: clones a GameObject tree with its components and points references inside the tree at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcGo == null && srcComp == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject src = srcGo ?? srcComp.go;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> comps = new List<Component>();
			GameObject dst = CloneTree(src, map, comps);
			foreach (Component c in comps) CopyFields(c, (Component)map[c], map);
			dst.name = src.name + "(Clone)";
			if (position.HasValue)
			{
				dst.tr.position = position.Value;
				dst.tr.rotation = rotation.Value;
			}
			EngineLoop.SyncTree(dst);
			return srcGo != null ? (Object)dst : map[srcComp];
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Component> comps)
		{
			GameObject dst = new GameObject(src.name);
			dst.activeFlag = src.activeFlag;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.placeholder = src.placeholder;
			dst.placeholderName = src.placeholderName;
			dst.placeholderChain = src.placeholderChain;
			dst.tr.localPosition = src.tr.localPosition;
			dst.tr.localRotation = src.tr.localRotation;
			dst.tr.localScale = src.tr.localScale;
			map[src] = dst;
			map[src.tr] = dst.tr;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component c2 = dst.AddComponentRaw(c.GetType());
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)c2).enabledFlag = b.enabledFlag;
				map[c] = c2;
				comps.Add(c);
			}
			foreach (Transform child in src.tr.children)
			{
				if (child.destroyed) continue;
				GameObject cc = CloneTree(child.go, map, comps);
				cc.tr.parentTr = dst.tr;
				dst.tr.children.Add(cc.tr);
			}
			return dst;
		}

		// Scripts: their serialized fields. Engine components: all their state.
		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!engine && !IsSerialized(f)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, engine, 0));
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
		{
			// A null stays null in the clone here; Unity's serializer gives the clone an empty
			// array or list, or a newly built object of a serializable class, for such a field.
			if (v == null) return null;
			Object o = v as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return engine ? a.Clone() : null;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, engine, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) list.Add(CopyValue(e, map, engine, depth + 1));
				return list;
			}
			if (engine || t.IsValueType || depth > 7) return v;
			// A [Serializable] class of the game's: copied member by member.
			object c = RuntimeHelpers.GetUninitializedObject(t);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) f.SetValue(c, CopyValue(f.GetValue(v), map, false, depth + 1));
			return c;
		}

		// Whether Unity would keep the field in the asset: public or [SerializeField], of a type it saves.
		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
			return IsSerializableType(f.FieldType, 0);
		}

		static bool IsSerializableType(Type t, int level)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (level == 0 && t.IsArray && t.GetArrayRank() == 1) return IsSerializableType(t.GetElementType(), 1);
			if (level == 0 && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], 1);
			if (t.IsGenericType || t.IsArray || typeof(Delegate).IsAssignableFrom(t)) return false;
			// Only engine structs count here; Unity also saves fields of engine classes such as
			// AnimationCurve and Gradient.
			if (t.Assembly == typeof(Object).Assembly) return t.IsValueType;
			if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsSerializable;
		}
	}
}
