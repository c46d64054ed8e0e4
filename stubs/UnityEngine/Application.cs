// Stand-in for the Unity engine: Application, Time, Input, Screen, Debug, PlayerPrefs, Resources, Social
// and their enums. Written for this project; the settings come from EngineHost (Host.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public enum SystemLanguage
	{
		Belarusian = 3,
		English = 10,
		Russian = 30,
		Ukrainian = 38,
	}

	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
	}

	public enum KeyCode
	{
		Return = 13,
		Escape = 27,
		Space = 32,
	}

	public static class Application
	{
		internal static string loadedLevel = "";

		public static RuntimePlatform platform => EngineHost.Platform;

		public static SystemLanguage systemLanguage => EngineHost.SystemLanguage;

		/// <summary>
		/// Always false in this stub, unlike Unity, where it is true while running inside the
		/// Editor.
		/// </summary>
		public static bool isEditor => false;

		public static string loadedLevelName => loadedLevel;

		public static string persistentDataPath
		{
			get
			{
				string path = EngineHost.PersistentDataPath;
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string productName => EngineHost.ProductName;

		public static string version => EngineHost.Version;

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}

		/// <summary>
		/// This stub records the URL and passes it to EngineHost's handler instead of opening it as
		/// Unity does.
		/// </summary>
		public static void OpenURL(string url)
		{
			lock (EngineHost.OpenedURLs)
				EngineHost.OpenedURLs.Add(url);
			EngineHost.OpenURLHandler?.Invoke(url);
		}

		public static void Quit()
		{
			Engine.SendToAllScripts("OnApplicationQuit");
			EngineHost.QuitRequested = true;
			EngineHost.QuitHandler?.Invoke();
		}
	}

	public static class Time
	{
		internal static float frameDelta;
		internal static bool inFixedStep;
		internal static float fixedStep = 0.02f;
		internal static float scale = 1f;
		internal static int frames;
		internal static double realtime;

		internal static void BeginFrame(float unscaledDelta)
		{
			frames++;
			realtime += unscaledDelta;
			frameDelta = unscaledDelta * scale;
		}

		internal static void Reset()
		{
			frameDelta = 0f;
			inFixedStep = false;
			fixedStep = 0.02f;
			scale = 1f;
			frames = 0;
			realtime = 0;
		}

		// Inside FixedUpdate, as in Unity, deltaTime is the fixed step.
		public static float deltaTime => inFixedStep ? fixedStep : frameDelta;

		public static float fixedDeltaTime
		{
			get { return fixedStep; }
			set { fixedStep = value; }
		}

		public static float timeScale
		{
			get { return scale; }
			set { scale = Math.Max(0f, value); }
		}

		public static int frameCount => frames;

		/// <summary>
		/// This sums the unscaled deltas passed to BeginFrame, so it advances only as frames are
		/// fed, unlike Unity, which reads the real clock.
		/// </summary>
		public static float realtimeSinceStartup => (float)realtime;
	}

	public static class Input
	{
		internal static Vector3 mouse;
		internal static bool mouseDownNext, mouseUpNext, mouseDown, mouseUp;
		internal static readonly HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		internal static void BeginFrame()
		{
			mouseDown = mouseDownNext;
			mouseUp = mouseUpNext;
			mouseDownNext = mouseUpNext = false;
			keysDown.Clear();
			keysDown.UnionWith(keysNext);
			keysNext.Clear();
		}

		internal static void EndFrame()
		{
			mouseDown = mouseUp = false;
			keysDown.Clear();
		}

		internal static void Reset()
		{
			EndFrame();
			mouseDownNext = mouseUpNext = false;
			keysNext.Clear();
			mouse = Vector3.zero;
		}

		public static Vector3 mousePosition => mouse;

		public static bool mousePresent => true;

		/// <summary>
		/// Always 0 in this stub, unlike Unity, which counts the current touches on a touch screen.
		/// </summary>
		public static int touchCount => 0;

		/// <summary>
		/// Only button 0 ever reports a press here, while Unity also reports buttons 1 and 2.
		/// </summary>
		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseDown;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button == 0 && mouseUp;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}
	}

	public static class Screen
	{
		public static int height => EngineHost.ScreenHeight;

		public static int sleepTimeout { get; set; } = -2;
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			EngineHost.AddLog(message == null ? "Null" : message.ToString());
		}

		/// <summary>
		/// This is logged the same way as Log here, while Unity marks it as an error.
		/// </summary>
		public static void LogError(object message)
		{
			EngineHost.AddLog(message == null ? "Null" : message.ToString());
		}
	}

	// Values are kept in PlayerPrefs.json under Application.persistentDataPath, read on first use and
	// written on every change.
	public static class PlayerPrefs
	{
		static readonly object sync = new object();
		static Dictionary<string, string> values;
		static string loadedFrom;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, string> Values()
		{
			string path = FilePath;
			if (values == null || loadedFrom != path)
			{
				values = new Dictionary<string, string>();
				loadedFrom = path;
				if (File.Exists(path))
				{
					try
					{
						values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? values;
					}
					catch (Exception e)
					{
						Debug.LogError("PlayerPrefs: cannot read " + path + ": " + e.Message);
					}
				}
			}
			return values;
		}

		static void Write()
		{
			string path = FilePath;
			string temp = path + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(values));
			File.Move(temp, path, true);
		}

		internal static void ClearCache()
		{
			lock (sync)
			{
				values = null;
				loadedFrom = null;
			}
		}

		public static string GetString(string key, string defaultValue = "")
		{
			lock (sync)
				return Values().TryGetValue(key, out string value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			lock (sync)
			{
				Values()[key] = value ?? "";
				Write();
			}
		}

		public static bool HasKey(string key)
		{
			lock (sync)
				return Values().ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (sync)
			{
				if (Values().Remove(key))
					Write();
			}
		}

		public static void Save()
		{
			lock (sync)
			{
				Values();
				Write();
			}
		}
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			if (path != null && EngineHost.Resources.TryGetValue(path, out Object found) && found != null)
				return found;
			return null;
		}
	}

	public static class Social
	{
		public static ISocialPlatform Active { get; set; }

		/// <summary>
		/// This throws NullReferenceException until Active is set, unlike Unity, where Active
		/// supplies a default platform.
		/// </summary>
		public static ILocalUser localUser => Active.localUser;
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}
}
