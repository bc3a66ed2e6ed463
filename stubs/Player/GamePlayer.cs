// The stand-in for the Unity player: starts the server stand-in, loads the scenes, runs frames and delivers input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Server;
using UnityEngine;

namespace Player
{
	public class GamePlayer
	{
		static bool ranBefore;

		public readonly string dataFolder;
		public readonly bool newPlayer;
		public GameServer server;
		public string baseUrl;
		// The scenes loaded so far, in order.
		public readonly List<string> scenes = new List<string>();

		bool ownFolder;
		Assembly game;
		FieldInfo dcInst;
		FieldInfo dcQueue;
		FieldInfo dcState;
		FieldInfo dcRequest;

		// A player with its own data folder (a fresh one in the temp folder when none is given) and its own server.
		public GamePlayer(string dataFolder = null, bool newPlayer = true)
		{
			if (dataFolder == null)
			{
				dataFolder = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
				ownFolder = true;
			}
			this.dataFolder = dataFolder;
			this.newPlayer = newPlayer;
		}

		// The game's type of that name (or the engine's), or null.
		public static Type GameType(string name)
		{
			Type t = GameAssembly().GetType(name);
			if (t == null) t = typeof(GameObject).Assembly.GetType("UnityEngine." + name);
			return t;
		}

		static Assembly GameAssembly()
		{
			return Assembly.Load("Game");
		}

		// Starts the server and loads the first scene (Boot unless another is named).
		public void Start(string scene = "Boot")
		{
			game = GameAssembly();
			if (ranBefore) ResetGameStatics();
			ranBefore = true;
			EngineLoop.Reset();
			Directory.CreateDirectory(dataFolder);
			EngineLoop.dataFolder = dataFolder;

			// The server reads the game's clock: the same time passes on both sides, however fast frames run.
			DateTime started = DateTime.UtcNow;
			GameServer.Clock = () => started.AddSeconds(Time.time);
			server = new GameServer(newPlayer);
			baseUrl = server.Start();
			EngineLoop.trustedCertificate = server.Certificate;
			SetStatic("DataControl", "server_base", baseUrl);
			SetStatic("DataControl", "api_base", baseUrl);

			Type dc = game.GetType("DataControl");
			if (dc != null)
			{
				dcInst = dc.GetField("inst", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				dcQueue = dc.GetField("requestQueue", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				dcState = dc.GetField("rState", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				dcRequest = dc.GetField("request", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			}

			EngineLoop.sceneLoader = name =>
			{
				Console.WriteLine("scene: " + name);
				scenes.Add(name);
				Scenes.Build(name);
			};
			Prefabs.Init();
			EngineLoop.LoadLevel(scene);
		}

		void SetStatic(string typeName, string field, object value)
		{
			Type t = game.GetType(typeName);
			FieldInfo f = t == null ? null : t.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			if (f != null) f.SetValue(null, value);
		}

		// A second player in the same process starts from the game's first static state, as a new process would.
		void ResetGameStatics()
		{
			foreach (Type t in game.GetTypes())
			{
				if (t.IsGenericTypeDefinition) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsLiteral || f.IsInitOnly) continue;
					f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
				}
				if (t.TypeInitializer != null)
				{
					try
					{
						// Reflection will not run a type initializer twice; a call from IL does.
						DynamicMethod dm = new DynamicMethod("reinit", null, null, t.Module, true);
						ILGenerator il = dm.GetILGenerator();
						il.Emit(OpCodes.Call, t.TypeInitializer);
						il.Emit(OpCodes.Ret);
						((Action)dm.CreateDelegate(typeof(Action)))();
					}
					catch (Exception e)
					{
						Console.WriteLine("player: cannot reset " + t.Name + ": " + e.Message);
					}
				}
			}
		}

		public int frame
		{
			get { return EngineLoop.frameCount; }
		}

		// The scene last loaded.
		public string scene
		{
			get { return EngineLoop.loadedLevelName; }
		}

		public void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) EngineLoop.Step();
		}

		// Runs frames until the condition holds (checked before each frame); false if it did not within maxFrames.
		public bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				EngineLoop.Step();
			}
			return condition();
		}

		// No request queued or under way and no scene load waiting.
		public bool idle
		{
			get { return Idle(true); }
		}

		// As idle, but with quietToo false a quiet request (one that opens no loading dialog: the game's background polls
		// of the board, the guild, the war and the multiplayer battle) does not count.
		bool Idle(bool quietToo)
		{
			if (EngineLoop.levelPending) return false;
			object dc = dcInst == null ? null : dcInst.GetValue(null);
			if (dc == null || !(UnityEngine.Object)dc) return true;
			foreach (RequestQueueObject r in (List<RequestQueueObject>)dcQueue.GetValue(dc))
				if (quietToo || !r._request.isQuiet) return false;
			if (dcState.GetValue(dc).ToString() == "WAIT") return true;
			DataRequest under = (DataRequest)dcRequest.GetValue(dc);
			return !quietToo && under != null && under.isQuiet;
		}

		// Runs until the request queue is empty.
		public bool RunUntilIdle(int maxFrames = 20000)
		{
			return RunUntil(() => idle, maxFrames);
		}

		// Runs until the game has been idle for some frames (5 s of game time by default: the splash, fades and timers
		// that lead to the next request have run out), the game's background polls not counted, and is idle. The wait
		// before each input line and at the end of input.
		public bool Settle(int idleFrames = 300, int maxFrames = 20000)
		{
			int quiet = 0;
			for (int i = 0; i < maxFrames; i++)
			{
				quiet = Idle(false) ? quiet + 1 : 0;
				if (quiet > idleFrames && idle) return true;
				EngineLoop.Step();
			}
			return false;
		}

		// The headless stand-in for the screen, one line: the scene, the Menu's current screen and the open popups with their message.
		public string Screen()
		{
			string s = "screen: " + scene;
			if (MenuMain.inst != null && MenuMain.inst.curScreen != null) s += " | " + MenuMain.inst.curScreen.GetType().Name;
			foreach (CommonPopup c in UnityEngine.Object.FindObjectsOfType<CommonPopup>())
			{
				s += " | " + c.gameObject.name.Replace("(Clone)", "");
				if (c.msg_text != null && !string.IsNullOrEmpty(c.msg_text.text)) s += ": " + c.msg_text.text.Replace('\n', ' ');
			}
			return s;
		}

		// The active object of that name (or path; a clone's "(Clone)" may be left out), else the first active object
		// carrying a script of that type name.
		public GameObject Find(string nameOrType)
		{
			GameObject go = GameObject.Find(nameOrType);
			if (go == null) go = GameObject.Find(nameOrType + "(Clone)");
			if (go != null) return go;
			Type t = GameType(nameOrType);
			if (t == null || !typeof(Component).IsAssignableFrom(t)) return null;
			UnityEngine.Object[] found = UnityEngine.Object.FindObjectsOfType(t);
			return found.Length > 0 ? ((Component)found[0]).gameObject : null;
		}

		// Delivers one input line between frames (tap and drag run the frames the finger needs):
		//   <object> <method> [<argument>]   SendMessage to that object (a button's tap, a plug-in's message)
		//   tap <object>                     finger down on the object for one frame, then up
		//   drag <object> <x> <y> <z>        finger down on the object, moved over ten frames to that world point, lifted
		//   pinch <pixels>                   two fingers down on the screen, moved that far apart (together when negative)
		//                                    over ten frames, lifted
		//   type <text>                      types into the open on-screen keyboard and closes it
		//   wait <frames>                    runs that many frames
		// Returns false when the line could not be delivered (the reason is printed).
		public bool Send(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return true;
			string[] parts = line.Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string verb = parts[0];
			if (verb == "type")
			{
				string text = line.Substring(4).Trim();
				if (EngineLoop.TypeText(text)) return true;
				Console.WriteLine("input: no keyboard open");
				return false;
			}
			if (verb == "wait" && parts.Length == 2)
			{
				int frames;
				if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out frames)) return CannotTake("wait", parts[1]);
				RunFrames(frames);
				return true;
			}
			if (parts.Length < 2)
			{
				Console.WriteLine("input: cannot read: " + line);
				return false;
			}
			if (verb == "tap") return Tap(parts[1]);
			float pixels;
			if (verb == "pinch") return Number(parts[1], out pixels) ? Pinch(pixels) : CannotTake("pinch", parts[1]);
			if (verb == "drag")
			{
				string[] p = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (p.Length != 5)
				{
					Console.WriteLine("input: drag <object> <x> <y> <z>");
					return false;
				}
				float x, y, z;
				if (!Number(p[2], out x) || !Number(p[3], out y) || !Number(p[4], out z)) return CannotTake("drag " + p[1], p[2] + " " + p[3] + " " + p[4]);
				return Drag(p[1], new Vector3(x, y, z));
			}
			GameObject go = Find(verb);
			if (go == null)
			{
				Console.WriteLine("input: no object " + verb);
				return false;
			}
			string method = parts[1];
			if (parts.Length < 3)
			{
				go.SendMessage(method);
				return true;
			}
			object arg;
			try
			{
				arg = Argument(go, method, parts[2]);
			}
			catch (Exception)
			{
				// As Unity logs a message call that it cannot make.
				return CannotTake(verb + " " + method, parts[2]);
			}
			go.SendMessage(method, arg);
			return true;
		}

		static bool Number(string text, out float value)
		{
			return float.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
		}

		// A line with an argument that its object and method (or its verb) cannot take: reported, and the next line read.
		static bool CannotTake(string objectAndMethod, string argument)
		{
			Console.WriteLine("input: " + objectAndMethod + " cannot take " + argument);
			return false;
		}

		// The argument in the type of the receiving method's parameter.
		static object Argument(GameObject go, string method, string text)
		{
			foreach (Component c in go.GetComponents<MonoBehaviour>())
			{
				for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						ParameterInfo[] ps = m.GetParameters();
						if (m.Name != method || ps.Length != 1) continue;
						Type pt = ps[0].ParameterType;
						if (pt == typeof(string) || pt == typeof(object)) return text;
						if (pt.IsEnum) return Enum.Parse(pt, text);
						return Convert.ChangeType(text, pt, CultureInfo.InvariantCulture);
					}
				}
			}
			return text;
		}

		public bool Tap(string objectName)
		{
			GameObject go = Find(objectName);
			if (go == null)
			{
				Console.WriteLine("input: no object " + objectName);
				return false;
			}
			EngineLoop.FingerDown(go, go.transform.position);
			EngineLoop.Step();
			EngineLoop.FingerUp();
			EngineLoop.Step();
			return true;
		}

		public bool Drag(string objectName, Vector3 to)
		{
			GameObject go = Find(objectName);
			if (go == null)
			{
				Console.WriteLine("input: no object " + objectName);
				return false;
			}
			Vector3 from = go.transform.position;
			EngineLoop.FingerDown(go, from);
			EngineLoop.Step();
			for (int i = 1; i <= 10; i++)
			{
				EngineLoop.FingerMove(Vector3.Lerp(from, to, i / 10f));
				EngineLoop.Step();
			}
			EngineLoop.FingerUp();
			EngineLoop.Step();
			return true;
		}

		public bool Pinch(float pixels)
		{
			EngineLoop.PinchDown();
			EngineLoop.Step();
			for (int i = 1; i <= 10; i++)
			{
				EngineLoop.PinchMove(pixels / 10f);
				EngineLoop.Step();
			}
			EngineLoop.PinchUp();
			EngineLoop.Step();
			return true;
		}

		// Ends the run: every object is destroyed (OnDestroy runs), the server stops, a data folder of its own is removed.
		public void Stop()
		{
			EngineLoop.DestroyAll();
			if (server != null) server.Stop();
			server = null;
			EngineLoop.Reset();
			if (ownFolder)
			{
				try
				{
					Directory.Delete(dataFolder, true);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
