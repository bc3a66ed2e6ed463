// Stand-in for UnityEngine.Object: name, identity, destruction, cloning and finding of engine objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Gives each object a rising instance id and registers objects that are neither GameObjects
	/// nor Components with EngineLoop. A destroyed object counts as null in ==, !=, Equals and the
	/// bool conversion. Cloning, destroying and finding go through Cloner and EngineLoop.
	/// </summary>
	public class Object
	{
		static int nextId = 1;
		internal int instanceId = NewId();
		internal bool destroyed;
		string objName = "";

		public Object()
		{
			if (!(this is GameObject) && !(this is Component)) EngineLoop.RegisterOther(this);
		}

		internal static int NewId()
		{
			return nextId++;
		}

		internal Object ShallowCopy()
		{
			Object o = (Object)MemberwiseClone();
			o.instanceId = NewId();
			o.destroyed = false;
			EngineLoop.RegisterOther(o);
			return o;
		}

		public virtual string name
		{
			get { return objName; }
			set { objName = value; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		// A destroyed object compares equal to null, as in Unity.
		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, null);
		}

		public static void Destroy(Object obj)
		{
			EngineLoop.ScheduleDestroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			EngineLoop.DestroyNow(obj);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored, so both overloads do the same. Unity refuses to
		/// destroy an asset unless this flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			EngineLoop.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go == null) return;
			// As Unity says: only a root object (and all below it) can be kept.
			if (go.tr.parentTr != null)
			{
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.keepOnLoad = true;
		}

		// The array is of the asked type, as the engine's is (callers cast it: "as Texture2D[]").
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = EngineLoop.FindObjects(type);
			Object[] result = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			found.CopyTo(result);
			return result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = EngineLoop.FindObjects(typeof(T));
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++) result[i] = (T)found[i];
			return result;
		}
	}
}
