// Stand-in for the Unity engine: EngineHost, the side of the engine a host program or a test drives
// (frames, input, messages, settings, hooks). Written for this project; it is not a Unity API.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public static class EngineHost
	{
		// hooks
		public static Action<string> SceneLoader;     // builds the scene Application.LoadLevel names
		public static Action QuitHandler;
		public static Action<string> OpenURLHandler;
		public static Action<string> LogHandler;

		// what the scripts did
		public static readonly List<string> Logs = new List<string>();          // lock it to read while threads run
		public static readonly List<string> OpenedURLs = new List<string>();
		public static bool QuitRequested;

		// settings the scripts read through Application and Screen
		public static string Version = "1.0";
		public static SystemLanguage SystemLanguage = SystemLanguage.English;
		public static RuntimePlatform Platform = RuntimePlatform.Android;
		public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "StoneTower", "persistentData");
		public static string ProductName = "StoneTower";
		public static int ScreenWidth = 800, ScreenHeight = 480;

		static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();

		// What Resources.Load(path) returns.
		public static Dictionary<string, Object> Resources => resources;

		// Every live object, roots and children.
		public static IEnumerable<GameObject> Objects
		{
			get
			{
				var live = new List<GameObject>();
				foreach (GameObject go in Engine.objects)
				{
					if (!go.destroyed)
						live.Add(go);
				}
				return live;
			}
		}

		public static Vector3 MousePosition
		{
			get { return Input.mouse; }
			set { Input.mouse = value; }
		}

		// Makes an object tree, built inactive, a prefab: outside the scene, copied active by Instantiate.
		public static GameObject Prefab(GameObject root)
		{
			if (root.activeSelf)
				throw new ArgumentException("build a prefab inactive, so that it gets no messages");
			Engine.MakePrefab(root);
			return root;
		}

		// Destroys every object at once, without messages, and puts the engine back to its start.
		public static void Reset()
		{
			Engine.Reset();
			lock (Logs)
				Logs.Clear();
			lock (OpenedURLs)
				OpenedURLs.Clear();
			QuitRequested = false;
			Input.Reset();
			Time.Reset();
			Application.loadedLevel = "";
			resources.Clear();
			Version = "1.0";
			SystemLanguage = SystemLanguage.English;
			Platform = RuntimePlatform.Android;
			ProductName = "StoneTower";
			ScreenWidth = 800;
			ScreenHeight = 480;
			Screen.sleepTimeout = -2;
			Social.Active = null;
			PlayerPrefs.ClearCache();
			SceneLoader = null;
			QuitHandler = null;
			OpenURLHandler = null;
			LogHandler = null;
		}

		// Runs the actions queued by NextFrame, then one frame: Start, FixedUpdate (0..n), Update,
		// coroutines, LateUpdate, then the destructions and a level load asked for during the frame.
		public static void Frame(float deltaTime = 1f / 30f)
		{
			Engine.Frame(deltaTime);
		}

		// Frames for that much simulated time, kept in pace with real time (KeepPace).
		public static void Run(float seconds, float deltaTime = 1f / 30f)
		{
			var clock = Stopwatch.StartNew();
			for (double elapsed = 0; elapsed < seconds - 1e-6; elapsed += deltaTime)
			{
				Frame(deltaTime);
				KeepPace(clock, elapsed + deltaTime);
			}
		}

		// Frames run at most ten times faster than real time, so that network threads keep pace with
		// the scripts' timeouts.
		static void KeepPace(Stopwatch clock, double simulatedSeconds)
		{
			int ahead = (int)(simulatedSeconds * 100 - clock.ElapsedMilliseconds);
			Thread.Sleep(Math.Max(ahead, 1));
		}

		// Like Run, but stops as soon as condition() is true (checked before each frame); returns it.
		public static bool RunUntil(Func<bool> condition, float maxSeconds, float deltaTime = 1f / 30f)
		{
			var clock = Stopwatch.StartNew();
			for (double elapsed = 0; elapsed < maxSeconds - 1e-6; elapsed += deltaTime)
			{
				if (condition())
					return true;
				Frame(deltaTime);
				KeepPace(clock, elapsed + deltaTime);
			}
			return condition();
		}

		// Thread-safe; the action runs at the start of the next frame.
		public static void NextFrame(Action action)
		{
			if (action != null)
				Engine.nextFrameActions.Enqueue(action);
		}

		// Calls the method by name on every component of target that has it; exceptions are logged.
		public static bool SendMessage(GameObject target, string method, params object[] args)
		{
			if (target == null)
				return false;
			return Engine.SendMessage(target, method, args);
		}

		// SendMessage to every active object.
		public static void Broadcast(string method, params object[] args)
		{
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.destroyed && go.activeInHierarchyState)
					Engine.SendMessage(go, method, args);
			}
		}

		public static Collision2D Collision(GameObject other)
		{
			return new Collision2D(other);
		}

		// Invokes the listeners of that object's Button.onClick.
		public static void Click(GameObject buttonObject)
		{
			UI.Button button = buttonObject == null ? null : buttonObject.GetComponent<UI.Button>();
			if (button == null)
			{
				AddLog("EngineHost.Click: no Button on " + (buttonObject == null ? "null" : "'" + buttonObject.name + "'"));
				return;
			}
			button.onClick?.Invoke();
		}

		// GetKeyDown(key) is true during the next frame only.
		public static void PressKey(KeyCode key)
		{
			Input.keysNext.Add(key);
		}

		// GetMouseButtonDown(0) is true during the next frame only.
		public static void MouseDown(Vector3 screenPosition)
		{
			Input.mouse = screenPosition;
			Input.mouseDownNext = true;
		}

		// GetMouseButtonUp(0) is true during the next frame only.
		public static void MouseUp(Vector3 screenPosition)
		{
			Input.mouse = screenPosition;
			Input.mouseUpNext = true;
		}

		public static void ApplicationFocus(bool focus)
		{
			Engine.SendToAllScripts("OnApplicationFocus", focus);
		}

		public static void ApplicationPause(bool pause)
		{
			Engine.SendToAllScripts("OnApplicationPause", pause);
		}

		// The clip that source's PlayOneShot was last given (null: none).
		public static AudioClip LastOneShot(AudioSource source)
		{
			return source == null ? null : source.lastOneShot;
		}

		internal static void AddLog(string text)
		{
			lock (Logs)
				Logs.Add(text);
			LogHandler?.Invoke(text);
		}
	}
}
