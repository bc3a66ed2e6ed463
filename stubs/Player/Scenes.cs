// The scene table: what each of the game's scenes holds at its root, as the scripts imply (the scene files are missing).
using System;
using System.Reflection;
using UnityEngine;

namespace Player
{
	public static class Scenes
	{
		// The stage editor's inspector choice, from the player's command line: "stage:<area>-<stage>" or "event:<event stage id>".
		public static string editorChoice = "stage:1-1";

		public static void Build(string name)
		{
			switch (name)
			{
				case "Boot":
					Root("DataControl", "DataControl");
					Root("TopMain", "TopMain");
					// The store plug-ins' listeners, which DataControl finds by path; like the plug-ins' own, they outlive the scene.
					Listener("AppleIAPListener", "AppleIAPListener");
					Listener("AndroidApListener", "AndroidAPListen");
					Gui();
					break;
				case "Menu":
				{
					GameObject menu = Root("MenuMain", "MenuMain");
					GameObject kuni = Root("kuni");
					Set(menu, "MenuMain", "kuni", kuni);
					Camera3D("RTSCam4");
					VillageCamera(GameObject.Find("/CameraRig/Main Camera"));
					Ground(BaseMain.LAYER_GROUND);
					Gui();
					break;
				}
				case "Game":
					Battle("HomeMain");
					break;
				case "SetDefense":
					Battle("DefenseMain");
					break;
				case "replay":
					Battle("ReplayMain");
					break;
				case "Visit":
				{
					GameObject visit = Root("VisitMain", "VisitMain");
					GameObject kuni = Root("kuni");
					Set(visit, "VisitMain", "kuni", kuni);
					Camera3D("RTSCam4");
					VillageCamera(GameObject.Find("/CameraRig/Main Camera"));
					Ground(BaseMain.LAYER_GROUND);
					Gui();
					break;
				}
				case "StageMaker":
				{
					// The stage editor's own scene: TopMain that loads no menu, an inactive HomeMain that StageMaker turns on, the
					// stage or event chosen (area 1 stage 1 unless another is).
					Root("DataControl", "DataControl");
					GameObject top = Root("TopMain", "TopMain");
					Set(top, "TopMain", "isLoadMenu", false);
					GameObject home = Battle("HomeMain");
					home.SetActive(false);
					GameObject maker = Root("StageMaker", "StageMaker");
					Set(maker, "StageMaker", "top", Script(top, "TopMain"));
					Set(maker, "StageMaker", "main", Script(home, "HomeMain"));
					Set(maker, "StageMaker", "rtscam", Script(GameObject.Find("/CameraRig/Main Camera"), "RTSCam3"));
					Set(maker, "StageMaker", "gui", GameObject.Find("/GUI"));
					string[] choice = editorChoice.Split(':', '-');
					Set(maker, "StageMaker", "makety", choice[0].ToUpperInvariant());
					bool ev = choice[0] == "event";
					Set(maker, "StageMaker", "EventID", ev ? int.Parse(choice[1]) : 0);
					Set(maker, "StageMaker", "AreaIndex", ev ? 1 : int.Parse(choice[1]));
					Set(maker, "StageMaker", "StageIndex", ev ? 1 : int.Parse(choice[2]));
					// No friend's monster joins an edited stage.
					Set(maker, "StageMaker", "FriendID", 0);
					Set(maker, "StageMaker", "FriendMonsterID", 0);
					break;
				}
				default:
					Console.WriteLine("player: no scene " + name);
					break;
			}
		}

		// A battle-field scene: its main script, the camera that RTSCam3 drives, the GUI root and the "stuff" root
		// that the characters are put under.
		static GameObject Battle(string main)
		{
			GameObject go = Root(main, main);
			Camera3D("RTSCam3");
			BattleCamera(GameObject.Find("/CameraRig/Main Camera"));
			Ground(BaseMain.LAYER_BOTTOM);
			// The camera reports zoom to, and asks drag state of, the scene's main.
			Set(GameObject.Find("/CameraRig/Main Camera"), "RTSCam3", "reciever", Script(go, main));
			GameObject gui = Gui();
			Set(go, "BaseMain", "gui", gui);
			Root("stuff");
			// The battle music player (soundbgm.inst).
			GameObject bgm = Root("BGM", "soundbgm");
			bgm.AddComponent<AudioSource>();
			return go;
		}

		// RTSCam3's inspector values, as its code implies: the camera sits on the rig (the reset slides it there) and
		// looks down the field's z (yaw 180, as the reset and the zoom set it). Mode 1 at pitch 50 and height 596.55
		// spans the heights of its pan speed (412.7-1515.804) over its zoom range (-1500..300, 0.8 of it along the
		// view) and faces (524.4, 0, 614.7), the start that SetFocusUnitPos moves from; mode 0 (pitch 45, zoom
		// -5000..5000) starts at the middle of its heights and faces the field's middle. Pans keep the focus on the
		// field (1600 x 1000 from the origin).
		static void BattleCamera(GameObject cam)
		{
			cam.transform.localPosition = Vector3.zero;
			Set(cam, "RTSCam3", "gameStartEuler", new Vector3(50f, 180f, 0f));
			Set(cam, "RTSCam3", "gameStartPosition", new Vector3(524.4f, 596.55f, 614.7f + 596.55f / Mathf.Tan(50f * Mathf.Deg2Rad)));
			Set(cam, "RTSCam3", "preStartEuler", new Vector3(45f, 180f, 0f));
			Set(cam, "RTSCam3", "preStartPosition", new Vector3(800f, 3898.46f, 500f + 3898.46f));
			Set(cam, "RTSCam3", "preZoomThreshLow", -5000f);
			foreach (string pre in new[] { "", "PRE_" })
			{
				Set(cam, "RTSCam3", pre + "CAM_MINX", 0f);
				Set(cam, "RTSCam3", pre + "CAM_MAXX", 1600f);
				Set(cam, "RTSCam3", pre + "CAM_MINY", 0f);
				Set(cam, "RTSCam3", pre + "CAM_MAXY", 1000f);
			}
		}

		// RTSCam4's inspector values, as its code implies: the camera looks down the village's z at pitch 45 (yaw 180: the
		// Menu's opening move runs along its view, 0.8 of the zoom distance from the rig) and sits where that move ends
		// (zoom 13766.25), which the Visit scene, without the move, shows as well. The rig, 27000 high, is the farthest
		// view (zoom 0); zoom 35355 is 7000 high, the heights over which the village's icons scale. The view faces the
		// village's middle, where its villagers walk (-8245, 0, -10514); pans keep it on the village, the land where its
		// villagers and animals go (x -15136..827, z -15783..-3437).
		static void VillageCamera(GameObject cam)
		{
			cam.transform.parent.position = new Vector3(-8245f, 27000f, -10514f + 27000f);
			cam.transform.localPosition = new Vector3(0f, -7787.371f, -7787.371f);
			cam.transform.localEulerAngles = new Vector3(45f, 180f, 0f);
			Set(cam, "RTSCam4", "zoomDist", 13766.25f);
			Set(cam, "RTSCam4", "zoomThreshLow", 0f);
			Set(cam, "RTSCam4", "zoomThreshHigh", 35355f);
			Set(cam, "RTSCam4", "CAM_MINX", -15136f);
			Set(cam, "RTSCam4", "CAM_MAXX", 827f);
			Set(cam, "RTSCam4", "CAM_MINY", -15783f);
			Set(cam, "RTSCam4", "CAM_MAXY", -3437f);
		}

		// The root that CommonPopup puts every popup under.
		static GameObject Gui()
		{
			GameObject gui = GameObject.Find("/GUI");
			return gui != null ? gui : Root("GUI");
		}

		// The main camera on a rig (the RTSCam scripts move the rig, their parent), looking down on the field.
		static void Camera3D(string camScript)
		{
			GameObject rig = Root("CameraRig");
			GameObject cam = EngineLoop.MakeSceneObject("Main Camera", typeof(Camera));
			cam.tag = "MainCamera";
			cam.transform.parent = rig.transform;
			cam.transform.localPosition = new Vector3(0f, 60f, -60f);
			cam.transform.localEulerAngles = new Vector3(45f, 0f, 0f);
			AddScript(cam, camScript);
		}

		// The ground that the camera scripts look for on their layer (RTSCam4 13, RTSCam3 15): a wide flat box at height 0.
		static void Ground(int layer)
		{
			GameObject ground = Root("Ground");
			ground.layer = layer;
			ground.AddComponent<BoxCollider>().size = new Vector3(100000f, 1f, 100000f);
		}

		// A root kept across scenes, made once (a later boot finds it there).
		static void Listener(string name, string script)
		{
			if (GameObject.Find("/" + name) == null) UnityEngine.Object.DontDestroyOnLoad(Root(name, script));
		}

		static GameObject Root(string name, params string[] scripts)
		{
			GameObject go = EngineLoop.MakeSceneObject(name);
			foreach (string s in scripts) AddScript(go, s);
			return go;
		}

		static void AddScript(GameObject go, string script)
		{
			Type t = GamePlayer.GameType(script);
			if (t == null)
			{
				Console.WriteLine("player: no script " + script + " in the game");
				return;
			}
			go.AddComponent(t);
		}

		static Component Script(GameObject go, string script)
		{
			Type t = GamePlayer.GameType(script);
			return go == null || t == null ? null : go.GetComponent(t);
		}

		// Sets an inspector value on the object's script of that type; a placeholder that stood in for it is removed.
		static void Set(GameObject go, string script, string field, object value)
		{
			Component c = Script(go, script);
			if (c == null) return;
			FieldInfo f = null;
			for (Type t = c.GetType(); t != null && f == null; t = t.BaseType)
				f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f == null) return;
			if (value is string && f.FieldType.IsEnum) value = Enum.Parse(f.FieldType, (string)value);
			object old = f.GetValue(c);
			f.SetValue(c, value);
			GameObject oldGo = old is Component ? ((Component)old).gameObject : old as GameObject;
			if (oldGo != null && oldGo != (object)value && oldGo.transform.IsChildOf(go.transform) && oldGo != go)
				UnityEngine.Object.DestroyImmediate(oldGo);
		}
	}
}
