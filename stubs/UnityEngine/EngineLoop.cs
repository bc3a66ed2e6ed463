// The stand-in's frame loop: object registry, lifecycle messages, coroutines, Invoke, deferred destroy and scene loads.
// The player (stubs/Player) drives it; the game's scripts never see it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class EngineLoop
	{
		class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float at;
			public float repeat;
		}

		class DestroyEntry
		{
			public Object obj;
			public float at;
		}

		static List<GameObject> objects = new List<GameObject>();
		static List<WeakReference<Object>> others = new List<WeakReference<Object>>();
		static int pruneAt = 4096;
		static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<InvokeEntry> invokes = new List<InvokeEntry>();
		static List<DestroyEntry> destroyQueue = new List<DestroyEntry>();
		static List<Task> requests = new List<Task>();
		internal static string pendingLevel;
		static bool loading;
		// True while a scene load destroys the old scene's objects.
		static bool unloading;

		internal static int frame;
		internal static float time;

		// Called on each scene load, after the old scene is gone, to build the new one's root objects.
		public static Action<string> sceneLoader;

		// The data folder (Application.persistentDataPath), where PlayerPrefs are kept.
		public static string dataFolder;

		// A server certificate that WWW trusts (the resource server's own HTTPS certificate).
		public static System.Security.Cryptography.X509Certificates.X509Certificate2 trustedCertificate;

		// The lengths of placeholder arrays ("Type.field"), as the missing assets held them; others get one element.
		public static System.Collections.Generic.Dictionary<string, int> arrayLengths = new System.Collections.Generic.Dictionary<string, int>();

		// Serialized fields that a placeholder leaves empty, as the missing asset held them (references set only at run time).
		public static Func<System.Reflection.FieldInfo, bool> leaveEmpty;

		// Called on a script added to a placeholder once its fields are filled: sets the inspector values the missing asset held.
		public static Action<Component> inspectorValues;

		// Called on a placeholder prefab that Resources.Load makes (its path): builds the children and values the missing asset held.
		public static Action<string, GameObject> prefabValues;

		// True for a component that a placeholder's missing asset did not hold: asking the placeholder for it answers null.
		public static Func<GameObject, Type, bool> placeholderLacks;

		// A placeholder of the first name answers as one of the second would: a second prefab that carries the same script.
		public static System.Collections.Generic.Dictionary<string, string> placeholderAliases = new System.Collections.Generic.Dictionary<string, string>();

		// Scripts that no missing asset carries (only the scene table puts them on objects): a placeholder asked for one has none.
		public static Func<Type, bool> neverOnPlaceholder;

		// The scene last loaded.
		public static string loadedLevelName = "";

		// The exceptions logged since the start (a message's or a coroutine's, as Unity logs them).
		public static int exceptions;

		public static int frameCount
		{
			get { return frame; }
		}

		// True when a scene load asked for by Application.LoadLevel waits for the end of the frame.
		public static bool levelPending
		{
			get { return pendingLevel != null; }
		}

		// Clears every object, coroutine and timer: a fresh start of the player.
		public static void Reset()
		{
			objects.Clear();
			others.Clear();
			startQueue.Clear();
			coroutines.Clear();
			invokes.Clear();
			destroyQueue.Clear();
			requests.Clear();
			pendingLevel = null;
			frame = 0;
			time = 0f;
			loadedLevelName = "";
			exceptions = 0;
			Time.timeScale = 1f;
			Input.Reset();
			TouchScreenKeyboard.current = null;
			Resources.Reset();
			PlayerPrefs.Reset();
		}

		// Destroys every object, kept-on-load ones and loaded assets too (the player's end).
		public static void DestroyAll()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.tr.parentTr == null) DestroyGameObject(go);
			Compact();
		}

		// Loads a scene at once: destroys what is not kept on load, then builds the new scene.
		public static void LoadLevel(string name)
		{
			pendingLevel = null;
			unloading = true;
			try
			{
				foreach (GameObject go in objects.ToArray())
				{
					if (go.destroyed || go.isAsset || go.tr.parentTr != null || go.keepOnLoad) continue;
					DestroyGameObject(go);
				}
			}
			finally
			{
				unloading = false;
			}
			Compact();
			loadedLevelName = name;
			// As in a scene file, every object is there (with its inspector values) before the first Awake.
			loading = true;
			try
			{
				if (sceneLoader != null) sceneLoader(name);
			}
			finally
			{
				loading = false;
			}
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.inScene && go.tr.parentTr == null) SyncTree(go);
		}

		// Runs one frame.
		public static void Step()
		{
			WaitForRequests();
			frame++;
			if (frame > 1) time += Time.deltaTime;
			RunStarts();
			RunInvokes();
			CallAll("Update");
			RunCoroutines(false);
			CallAll("LateUpdate");
			RunCoroutines(true);
			RunDestroys();
			if (pendingLevel != null) LoadLevel(pendingLevel);
			Input.EndFrame();
		}

		// ---- the player's hands ----

		// A scene root standing for an object of the missing scene: a placeholder carrying the given scripts.
		// Called by the scene loader: Awake comes once the whole scene is built.
		public static GameObject MakeSceneObject(string name, params Type[] scripts)
		{
			GameObject go = Placeholders.Make(name, false);
			foreach (Type t in scripts) go.AddComponent(t);
			return go;
		}

		// Puts the finger down on an object (or, with none, on a world point) for the next frame.
		public static void FingerDown(GameObject on, Vector3 worldPoint)
		{
			Input.FingerDown(on, worldPoint);
		}

		public static void FingerMove(Vector3 worldPoint)
		{
			Input.FingerMove(worldPoint);
		}

		public static void FingerUp()
		{
			Input.FingerUp();
		}

		// Two fingers on the screen for a pinch; the second is moved that many pixels away from the first (toward it when
		// negative); both are lifted.
		public static void PinchDown()
		{
			Input.PinchDown();
		}

		public static void PinchMove(float by)
		{
			Input.PinchMove(by);
		}

		public static void PinchUp()
		{
			Input.PinchUp();
		}

		// Types into the open on-screen keyboard and closes it; false when none is open.
		public static bool TypeText(string text)
		{
			return TouchScreenKeyboard.Type(text);
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void RegisterOther(Object o)
		{
			others.Add(new WeakReference<Object>(o));
			if (others.Count >= pruneAt)
			{
				others.RemoveAll(w => { Object x; return !w.TryGetTarget(out x) || x.destroyed; });
				pruneAt = Math.Max(4096, others.Count * 2);
			}
		}

		internal static void AddRequest(Task t)
		{
			requests.Add(t);
		}

		// HTTP requests run on the thread pool; each frame waits for those under way, so that
		// from the game's side an answer takes one frame and runs are repeatable.
		static void WaitForRequests()
		{
			foreach (Task t in requests.ToArray())
			{
				try
				{
					t.Wait(TimeSpan.FromSeconds(60));
				}
				catch (Exception)
				{
				}
			}
			requests.RemoveAll(t => t.IsCompleted);
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.inScene) yield return go;
		}

		internal static List<Object> FindObjects(Type type)
		{
			List<Object> found = new List<Object>();
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
			{
				foreach (GameObject go in SceneObjects())
				{
					if (!go.activeInHierarchy) continue;
					if (type.IsInstanceOfType(go)) found.Add(go);
					foreach (Component c in go.components)
						if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
				}
			}
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
			{
				others.RemoveAll(w => { Object o; return !w.TryGetTarget(out o) || o.destroyed; });
				foreach (WeakReference<Object> w in others)
				{
					Object o;
					if (w.TryGetTarget(out o) && type.IsInstanceOfType(o)) found.Add(o);
				}
			}
			return found;
		}

		static List<MonoBehaviour> LiveBehaviours(bool startedOnly)
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components)
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && mb.onEnabled && (!startedOnly || mb.started)) list.Add(mb);
				}
			}
			return list;
		}

		static void CallAll(string method)
		{
			foreach (MonoBehaviour mb in LiveBehaviours(true))
				if (!mb.destroyed && mb.onEnabled) Messages.Call(mb, method, null, false);
		}

		// Brings one script's Awake / OnEnable / OnDisable up to date with its object's state.
		internal static void Sync(MonoBehaviour mb)
		{
			if (mb.destroyed || mb.go == null || loading) return;
			bool live = mb.go.inScene && mb.go.activeInHierarchy;
			if (live && !mb.awoken)
			{
				mb.awoken = true;
				Messages.Call(mb, "Awake", null, false);
				if (mb.destroyed) return;
				live = mb.go.inScene && mb.go.activeInHierarchy;
			}
			bool on = live && mb.enabledFlag;
			if (on && !mb.onEnabled)
			{
				mb.onEnabled = true;
				Messages.Call(mb, "OnEnable", null, false);
				if (!mb.started && !mb.startPending)
				{
					mb.startPending = true;
					startQueue.Add(mb);
				}
			}
			else if (!on && mb.onEnabled)
			{
				mb.onEnabled = false;
				Messages.Call(mb, "OnDisable", null, false);
			}
			if (!live) StopCoroutines(mb, null, null, null);
		}

		internal static void SyncTree(GameObject go)
		{
			if (go.destroyed) return;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) Sync(mb);
			}
			foreach (Transform child in go.tr.children.ToArray()) SyncTree(child.go);
		}

		static void RunStarts()
		{
			while (startQueue.Count > 0)
			{
				MonoBehaviour[] list = startQueue.ToArray();
				startQueue.Clear();
				foreach (MonoBehaviour mb in list)
				{
					mb.startPending = false;
					if (mb.destroyed || !mb.onEnabled || mb.started) continue;
					mb.started = true;
					Messages.Call(mb, "Start", null, false);
				}
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.go == null || !owner.go.activeInHierarchy || owner.destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.owner = owner;
			co.methodName = methodName;
			co.routine = routine;
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName, IEnumerator routine, Coroutine which)
		{
			foreach (Coroutine co in coroutines)
			{
				if (co.owner != (object)owner || co.done) continue;
				if (methodName != null && co.methodName != methodName) continue;
				if (routine != null && co.routine != routine) continue;
				if (which != null && co != (object)which) continue;
				co.done = true;
			}
		}

		// Runs a coroutine until its next yield, entering nested enumerators.
		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				IEnumerator top = co.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (!moved)
				{
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator)
				{
					co.stack.Push((IEnumerator)cur);
					continue;
				}
				co.wait = cur;
				co.waitFrame = frame;
				WaitForSeconds ws = cur as WaitForSeconds;
				if (ws != null) co.resumeAt = time + ws.seconds;
				return;
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is WaitForSeconds) return time >= co.resumeAt && frame > co.waitFrame;
			if (w is Coroutine) return ((Coroutine)w).done;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AssetBundleRequest) return ((AssetBundleRequest)w).isDone;
			return frame > co.waitFrame;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.destroyed)
				{
					co.done = true;
					continue;
				}
				if (Ready(co, endOfFrame)) Advance(co);
			}
			coroutines.RemoveAll(c => c.done);
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			InvokeEntry e = new InvokeEntry();
			e.owner = owner;
			e.method = method;
			e.at = time + delay;
			e.repeat = repeat;
			invokes.Add(e);
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return invokes.Exists(e => e.owner == (object)owner && e.method == method);
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (!invokes.Contains(e)) continue;
				if (e.owner.destroyed)
				{
					invokes.Remove(e);
					continue;
				}
				if (time < e.at) continue;
				if (e.repeat >= 0f) e.at += Math.Max(e.repeat, 1e-4f);
				else invokes.Remove(e);
				Messages.Call(e.owner, e.method, null, false);
			}
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			if (obj == null || KeptWhileUnloading(obj)) return;
			DestroyEntry e = new DestroyEntry();
			e.obj = obj;
			e.at = time + delay;
			destroyQueue.Add(e);
		}

		static void RunDestroys()
		{
			foreach (DestroyEntry e in destroyQueue.ToArray())
			{
				if (e.at > time) continue;
				destroyQueue.Remove(e);
				DestroyNow(e.obj);
			}
			Compact();
		}

		static void Compact()
		{
			objects.RemoveAll(o => o.destroyed);
		}

		// The scene mains' OnDestroy destroy every object they find while the scene unloads; as in the game's player,
		// that leaves the objects kept on load (DataControl) alive.
		static bool KeptWhileUnloading(Object obj)
		{
			if (!unloading) return false;
			GameObject kept = obj as GameObject;
			if (kept == null && obj is Component) kept = ((Component)obj).gameObject;
			return kept != null && kept.tr.root.gameObject.keepOnLoad;
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed || KeptWhileUnloading(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c.go != null && c.go.dying) return;
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) Retire(mb);
				c.destroyed = true;
				if (c.go != null) c.go.components.Remove(c);
				return;
			}
			obj.destroyed = true;
		}

		static void Retire(MonoBehaviour mb)
		{
			if (mb.onEnabled)
			{
				mb.onEnabled = false;
				Messages.Call(mb, "OnDisable", null, false);
			}
			if (mb.awoken) Messages.Call(mb, "OnDestroy", null, false);
			StopCoroutines(mb, null, null, null);
			CancelInvoke(mb, null);
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.dying) return;
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree) g.dying = true;
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.destroyed) Retire(mb);
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.components) c.destroyed = true;
				g.destroyed = true;
			}
			if (go.tr.parentTr != null) go.tr.parentTr.children.Remove(go.tr);
		}

		static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform c in go.tr.children) if (!c.go.dying) CollectTree(c.go, tree);
		}
	}
}
