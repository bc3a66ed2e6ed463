// Stand-in for UnityEngine.GameObject: a named, layered, activatable holder of components in a hierarchy.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a Transform as the first component, registers each new object with EngineLoop, and
	/// reads the active state up the parent chain. SendMessage and BroadcastMessage go through
	/// Messages, and a broadcast reaches the object before its children. On a placeholder object,
	/// GetComponent, GetComponentInChildren and GetComponentsInChildren create the asked component
	/// through Placeholders when none is found. Unity instead returns null or an empty array. On
	/// such an object, AddComponent also fills the new component through Placeholders before
	/// EngineLoop.Sync.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal Transform tr;
		internal List<Component> components = new List<Component>();
		internal bool activeFlag = true;
		internal bool keepOnLoad;
		// True from the start of its destruction: OnDestroy runs once, as in Unity.
		internal bool dying;
		// A prefab or other loaded asset: not in the scene, gets no messages.
		internal bool isAsset;
		// Stands for a missing asset: answers what the scripts ask of it (see Placeholders).
		internal bool placeholder;
		internal string placeholderName;
		internal List<Type> placeholderChain;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			EngineLoop.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components) AddComponent(t);
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return tr; }
		}

		public bool activeSelf
		{
			get { return activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = tr; t != null; t = t.parentTr)
					if (!t.go.activeFlag) return false;
				return true;
			}
		}

		internal bool inScene
		{
			get { return !tr.root.go.isAsset && !destroyed; }
		}

		public void SetActive(bool value)
		{
			if (activeFlag == value) return;
			activeFlag = value;
			EngineLoop.SyncTree(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = AddComponentRaw(componentType);
			if (placeholder)
			{
				Placeholders.Fill(c);
				if (EngineLoop.inspectorValues != null) EngineLoop.inspectorValues(c);
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) EngineLoop.Sync(mb);
			return c;
		}

		// Creates and attaches the component without calling any of its messages.
		internal Component AddComponentRaw(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			if (placeholder) return Placeholders.AddFor(this, type);
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (c is T && !c.destroyed) list.Add((T)(object)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, false, list, true);
			if (list.Count > 0) return list[0];
			if (placeholder) return Placeholders.AddFor(this, type);
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			Component[] found = GetComponentsInChildren(typeof(T), includeInactive);
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++) result[i] = (T)(object)found[i];
			return result;
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, includeInactive, list, false);
			if (list.Count == 0 && placeholder)
			{
				Component c = Placeholders.AddFor(this, type);
				if (c != null) list.Add(c);
			}
			return list.ToArray();
		}

		internal void CollectInChildren(Type type, bool includeInactive, List<Component> list, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					list.Add(c);
					if (firstOnly) return;
				}
			}
			foreach (Transform child in tr.children.ToArray())
			{
				child.go.CollectInChildren(type, includeInactive, list, firstOnly);
				if (firstOnly && list.Count > 0) return;
			}
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Messages.SendToObject(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object value)
		{
			BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = Broadcast(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		bool Broadcast(string methodName, object value)
		{
			bool received = Messages.SendToObject(this, methodName, value);
			foreach (Transform child in tr.children.ToArray())
				if (child.go.Broadcast(methodName, value)) received = true;
			return received;
		}

		// Finds an active scene object by name, or by a path of names ("/root/child" or "parent/child").
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool fromRoot = name.StartsWith("/");
			if (fromRoot) name = name.Substring(1);
			int slash = name.IndexOf('/');
			string first = slash < 0 ? name : name.Substring(0, slash);
			string rest = slash < 0 ? null : name.Substring(slash + 1);
			foreach (GameObject go in EngineLoop.SceneObjects())
			{
				if (go.name != first || !go.activeInHierarchy) continue;
				if (fromRoot && go.tr.parentTr != null) continue;
				if (rest == null) return go;
				Transform t = go.tr.FindExisting(rest);
				if (t != null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}

	}
}
