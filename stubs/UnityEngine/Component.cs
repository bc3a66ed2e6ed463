// Stand-in for UnityEngine.Component: a part attached to a GameObject.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject
		{
			get { return go; }
		}

		public Transform transform
		{
			get { return go != null ? go.transform : null; }
		}

		public override string name
		{
			get { return go != null ? go.name : base.name; }
			set { if (go != null) go.name = value; else base.name = value; }
		}

		public string tag
		{
			get { return go.tag; }
			set { go.tag = value; }
		}

		public Renderer renderer
		{
			get { return go.GetComponent<Renderer>(); }
		}

		/// <summary>
		/// This stub only compares the strings; Unity also reports an error when the tag is not
		/// defined in the project.
		/// </summary>
		public bool CompareTag(string t)
		{
			return go.tag == t;
		}

		public T GetComponent<T>()
		{
			return go.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return go.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return go.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return go.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return go.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return go.GetComponentsInChildren<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			go.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			go.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			go.SendMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			go.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, object value)
		{
			go.BroadcastMessage(methodName, value);
		}

		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			go.BroadcastMessage(methodName, value, options);
		}
	}
}
