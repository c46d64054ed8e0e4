// The host: does the engine's part for the scenes the scripts load and nothing more. It starts the
// game's server stand-in in this process, points the scripts' address settings at it, loads "mainMenu"
// (built by MainMenuScene; SingleScene builds "tutorSingle" and "single", OnlineScenes "tutorOnline",
// "room" and "online" when the scripts load them), runs the frame loop at 30 frames a second in real
// time, prints what the scripts log and reads commands from standard input, one a line, running each
// between two frames (a wait counts frames).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Example {
	/// <summary>
	/// Everything runs on the main thread except the stdin reader, which only fills the command
	/// queue. The static fields below are the state that RunFrames and the commands share.
	/// </summary>
	public static class Program {
		/// <summary>
		/// Each EngineHost.Frame advances the scripts' clock by this fixed step, whatever the wall
		/// clock does. Wait converts seconds into frames with it, so 2 seconds is 60 frames.
		/// </summary>
		const float FrameTime = 1f / 30f;
		const string Usage =
@"usage: dotnet run --project example [-- options]
  --tcp-port N         the server stand-in's protocol port (default 8080; the scripts connect to 8080)
  --http-port N        the server stand-in's HTTP port (default 8081)
  --version V          Application.version (default 1.0)
  --server-version V   the version the server list gives (default: the same as --version)
  --language L         the system language: English, Russian, ... (default English)
  --google ID:NAME     the account the Google Play stand-in signs in (default: none)
  --vk ID:FIRST:LAST   the account the VK stand-in signs in (default: none)
  --players N          N other players on the server, for the rating table (default 0)
commands, one a line:
  call <object> <method> [argument]   SendMessage to the named object, as a button wired in the scene
  click <object>                      invoke the object's Button.onClick listeners (added at run time)
  press <object>                      the pointer goes down on the object, which gets OnMouseDown
  move <x> <y>                        the pointer moves to that world point (through cameraMain)
  release                             the pointer goes up; the pressed object gets OnMouseUp
  land <object>                       the stone in play comes down on the object and the tower sleeps
  escape                              the Escape key down for one frame
  wait <seconds>                      let the frames of that many seconds run (30 a second)
  texts                               the Text components on screen, by object name
  user                                the signed-in user's numbers
  quit                                end";

		/// <summary>
		/// The stdin reader thread fills this queue and the frame loop drains it, so it is a
		/// concurrent queue. Lines go in raw; they are trimmed and filtered only when dequeued.
		/// </summary>
		static readonly ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		/// <summary>
		/// Set by the reader thread at the end of input and by Ctrl+C. It is volatile so the frame
		/// loop sees it without a lock. The loop stops for it only once the queue is also empty, so
		/// every piped command still runs.
		/// </summary>
		static volatile bool inputEnded;
		/// <summary>
		/// Ends RunFrames at its next check. It is set by the quit command, by Ctrl+C, by the
		/// scripts' Application.Quit through QuitHandler, and by drained input.
		/// </summary>
		static bool quitting;
		static Stopwatch clock;
		/// <summary>
		/// The number of frames still to skip before the next command. While it is above zero,
		/// RunNextCommand counts it down instead of reading the queue.
		/// </summary>
		static int waitFrames;

		public static int Main(string[] args) {
			Options options;
			try {
				// Parse throws ArgumentException for a bad or unknown option or a missing value.
				// The program then prints the message and the usage and exits with 2.
				options = Options.Parse(args);
			} catch (ArgumentException e) {
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}
			// Help is acted on only after every argument has parsed. So "--help" anywhere in the
			// arguments wins, unless another option is bad.
			if (options.Help) {
				Console.WriteLine(Usage);
				return 0;
			}

			// A fresh temporary folder becomes the persistent data path, so each run starts with
			// no files saved by earlier runs. From here on, every exit path deletes it.
			string dataPath = Directory.CreateTempSubdirectory("stonetower-example-").FullName;
			GameServer.Server server;
			try {
				// The server is started before any scene loads. If it cannot bind a port, for
				// example because the port is taken, a SocketException ends the program with 1,
				// after the folder is removed.
				server = StartServer(options);
			} catch (System.Net.Sockets.SocketException e) {
				Console.Error.WriteLine("the server stand-in cannot listen on 127.0.0.1 (TCP " + options.TcpPort + ", HTTP " + options.HttpPort + "): " + e.Message);
				Directory.Delete(dataPath, true);
				return 1;
			}
			try {
				SetUpEngine(options, dataPath);
				Console.WriteLine("Stone Tower: scene \"" + MainMenuScene.SceneName + "\", server stand-in on 127.0.0.1 (TCP " + options.TcpPort + ", HTTP " + options.HttpPort + "). Commands: call, click, press, move, release, land, escape, wait, texts, user, quit.");
				if (options.TcpPort != 8080) {
					Console.WriteLine("note: ClientWork connects to TCP port 8080 whatever this option says, so sign-in reaches whatever listens there");
				}
				// Ctrl+C does not kill the process. The handler cancels termination and raises
				// both flags, so the loop ends after its current frame, and the finally block
				// still stops the server and deletes the folder.
				Console.CancelKeyPress += (sender, e) => {
					e.Cancel = true;
					inputEnded = true;
					quitting = true;
				};
				StartReadingInput();
				// The scene loader set in SetUpEngine decides what this builds. A name it does not
				// know builds nothing.
				Application.LoadLevel(MainMenuScene.SceneName);
				RunFrames();
				if (!EngineHost.QuitRequested) {
					// The program ends as the application would: the scripts hear of it first.
					EngineHost.Broadcast("OnApplicationQuit");
				}
			} finally {
				// Runs even when engine setup or a frame throws. A folder that cannot be deleted
				// is ignored, but only for an IOException; anything else propagates.
				server.Dispose();
				try {
					Directory.Delete(dataPath, true);
				} catch (IOException) {
				}
			}
			return 0;
		}

		static GameServer.Server StartServer(Options options) {
			GameServer.ServerOptions serverOptions = new GameServer.ServerOptions();
			serverOptions.Host = "127.0.0.1";
			serverOptions.TcpPort = options.TcpPort;
			serverOptions.HttpPort = options.HttpPort;
			serverOptions.Version = options.ServerVersion;
			GameServer.Server server = new GameServer.Server(serverOptions);
			server.Start();
			// Player i: cups 100 - 5i and best tower 40 - 2i (places i + 1 while N <= 20), a guest, a VK
			// player or a Google player in turn.
			for (int i = 0; i < options.Players; i++) {
				// The type cycles 0, 1, 2. A non-guest's social id is type*1000 + i + 1, so index
				// 4 (type 1) gets "1005" and index 5 (type 2) gets "2006". Guests get an empty id.
				byte type = (byte)(i % 3);
				// Math.Max keeps the values from going below zero before the unsigned casts. From
				// index 20 on (the 21st player), both the cups and the best tower are 0.
				server.AddPlayer("Player " + (i + 1), type, type == 0 ? "" : (type * 1000 + i + 1).ToString(),
					(uint)Math.Max(100 - 5 * i, 0), (ushort)Math.Max(40 - 2 * i, 0), (uint)i, (uint)(i + 1));
			}
			return server;
		}

		/// <summary>
		/// Main runs this before the first LoadLevel, so the data path, version, language, handlers
		/// and sign-in accounts are in place when the first scene loads.
		/// </summary>
		static void SetUpEngine(Options options, string dataPath) {
			EngineHost.Reset();
			EngineHost.PersistentDataPath = dataPath;
			EngineHost.Version = options.Version;
			EngineHost.SystemLanguage = options.Language;
			EngineHost.SceneLoader = LoadScene;
			EngineHost.QuitHandler = () => {
				Console.WriteLine("Application.Quit");
				quitting = true;
			};
			EngineHost.OpenURLHandler = url => Console.WriteLine("OpenURL: " + url);
			EngineHost.LogHandler = message => Console.WriteLine("log: " + message);
			MainMenuScene.PointAtServer("127.0.0.1", options.HttpPort);
			if (options.Google != null) {
				options.Google.ImageUrl = "http://127.0.0.1:" + options.HttpPort + "/avatar/google" + Uri.EscapeDataString(options.Google.Id) + ".png";
			}

			// Each platform is reset before its account is set. The account is null unless its
			// option was given.
			GooglePlayGames.PlayGamesPlatform.Reset();
			GooglePlayGames.PlayGamesPlatform.SignInAccount = options.Google;
			VKPlugin.Reset();
			VKPlugin.SignInAccount = options.VK;
		}

		/// <summary>
		/// Dispatches on the exact scene name. OnlineScenes.Build returns false for a name it does
		/// not build; then only a message is printed and the frame loop carries on.
		/// </summary>
		static void LoadScene(string name) {
			if (name == MainMenuScene.SceneName) {
				MainMenuScene.Build();
			} else if (name == SingleScene.TutorialSceneName) {
				SingleScene.BuildTutorial();
			} else if (name == SingleScene.SceneName) {
				SingleScene.Build();
			} else if (!OnlineScenes.Build(name)) {
				Console.WriteLine("scene \"" + name + "\" is not written here: nothing is built");
			}
		}

		static void StartReadingInput() {
			// ReadLine blocks, so reading runs on its own thread. It is a background thread, so a
			// reader still waiting on the console does not keep the process alive after Main
			// returns. inputEnded is raised only after the last line has been enqueued.
			Thread reader = new Thread(() => {
				string line;
				while ((line = Console.In.ReadLine()) != null) {
					commands.Enqueue(line);
				}
				inputEnded = true;
			});
			reader.IsBackground = true;
			reader.Name = "stdin";
			reader.Start();
		}

		// 30 frames a second on the real-time clock; after each frame, one command if one is due.
		static void RunFrames() {
			clock = Stopwatch.StartNew();
			// The wall-clock deadline, in seconds since the clock started, of the frame just run.
			double next = 0;
			while (!quitting) {
				EngineHost.Frame(FrameTime);
				next += FrameTime;
				// The time left before the deadline is slept off. The third frame's deadline is
				// 0.1 s; if the clock reads 0.07 s, the loop sleeps 0.03 s.
				double ahead = next - clock.Elapsed.TotalSeconds;
				if (ahead > 0) {
					Thread.Sleep(TimeSpan.FromSeconds(ahead));
				} else if (ahead < -1) {
					next = clock.Elapsed.TotalSeconds;
				}
				// No command runs after a frame that ended the loop.
				if (!quitting) {
					RunNextCommand();
				}
			}
		}

		/// <summary>
		/// At most one command runs per frame, and none while a wait is counting down. So each
		/// command's effects get at least one frame before the next command runs.
		/// </summary>
		static void RunNextCommand() {
			// A one-second wait sets 30, so the next command runs after 31 frames instead of the
			// usual one.
			if (waitFrames > 0) {
				waitFrames--;
				return;
			}
			string line;
			if (!commands.TryDequeue(out line)) {
				// inputEnded is set only after the reader's last Enqueue. Once it reads true, an
				// empty queue means every line has run; IsEmpty also catches a line that arrived
				// after the failed TryDequeue.
				if (inputEnded && commands.IsEmpty) {
					quitting = true;
				}
				return;
			}
			line = line.Trim();
			// Blank lines and lines starting with '#' are skipped, but they still use up this
			// frame's turn.
			if (line.Length == 0 || line.StartsWith("#")) {
				return;
			}
			// Piped commands are echoed so the output reads as a transcript; typed commands
			// already show on the console.
			if (Console.IsInputRedirected) {
				Console.WriteLine("> " + line);
			}
			// Any exception from a command is printed, and the loop goes on. An example is the
			// FormatException from parsing a call argument.
			try {
				Run(line);
			} catch (Exception e) {
				Console.WriteLine("error: " + e.Message);
			}
		}

		static void Run(string line) {
			string rest;
			// The command word must match exactly and in lowercase; "Call" falls to the default
			// branch.
			string command = NextWord(line, out rest);
			switch (command) {
				case "call":
					Call(rest);
					break;
				case "click":
					Click(rest);
					break;
				case "press":
					Press(rest);
					break;
				case "move":
					Move(rest);
					break;
				case "release":
					HostInput.Release();
					break;
				case "land":
					Land(rest);
					break;
				case "escape":
					EngineHost.PressKey(KeyCode.Escape);
					break;
				case "wait":
					Wait(rest);
					break;
				case "texts":
					PrintTexts();
					break;
				case "user":
					PrintUser();
					break;
				case "quit":
					quitting = true;
					break;
				default:
					Console.WriteLine("unknown command \"" + command + "\": call, click, press, move, release, land, escape, wait, texts, user, quit");
					break;
			}
		}

		// call <object> <method> [argument]: what a button wired in the scene does.
		static void Call(string text) {
			string rest;
			// The argument is everything after the method name, spaces included. "call menu Show
			// two words" passes the single string "two words".
			string objectName = NextWord(text, out rest);
			string method = NextWord(rest, out rest);
			if (method.Length == 0) {
				Console.WriteLine("usage: call <object> <method> [argument]");
				return;
			}
			GameObject target = Find(objectName);
			if (target == null) {
				return;
			}
			// With no argument, an empty array is sent; otherwise exactly one value, typed by
			// Argument.
			object[] arguments = rest.Length == 0 ? new object[0] : new object[] { Argument(target, method, rest) };
			if (!EngineHost.SendMessage(target, method, arguments)) {
				Console.WriteLine("no script on \"" + objectName + "\" has a method " + method);
			}
		}

		static void Click(string objectName) {
			GameObject target = Find(objectName);
			if (target == null) {
				return;
			}
			// Objects without a Button are refused here instead of being passed to
			// EngineHost.Click.
			if (target.GetComponent<Button>() == null) {
				Console.WriteLine("\"" + objectName + "\" has no Button: for a button wired in the scene, call the method it calls");
				return;
			}
			EngineHost.Click(target);
		}

		static void Press(string objectName) {
			GameObject target = Find(objectName);
			if (target != null) {
				HostInput.Press(target);
			}
		}

		static void Move(string text) {
			string rest;
			float x, y;
			// Both coordinates parse with the invariant culture, so "1.5" works whatever the
			// system locale. A third word makes the second parse fail, because rest keeps
			// everything after x: "1 2 3" leaves "2 3".
			if (!float.TryParse(NextWord(text, out rest), NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				|| !float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
				Console.WriteLine("usage: move <x> <y>");
				return;
			}
			HostInput.MoveTo(x, y);
		}

		static void Land(string objectName) {
			GameObject on = Find(objectName);
			// "no stone in play" is printed only when the object was found and HostInput.Land
			// returned null. A missing object has already been reported by Find.
			if (on != null && HostInput.Land(on) == null) {
				Console.WriteLine("no stone in play");
			}
		}

		static void Wait(string text) {
			double seconds;
			// Parsing uses the invariant culture. Negative values and text that is not a number
			// are refused, and no wait is set.
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0) {
				Console.WriteLine("usage: wait <seconds>");
				return;
			}
			// Counted in frames, the scripts' clock (Time, realtimeSinceStartup), not on the wall clock:
			// a session then runs each command at the same game time on every run, and what the
			// scripts draw from that clock (the online mode seeds Random with it to draw who moves
			// first) comes out the same.
			waitFrames = (int)Math.Min(Math.Round(seconds / FrameTime), int.MaxValue);
		}

		/// <summary>
		/// Splits off the first run of non-whitespace. rest is what follows, trimmed at both ends.
		/// "  call a b " gives "call" with rest "a b"; empty text gives "" and "".
		/// </summary>
		static string NextWord(string text, out string rest) {
			text = text.TrimStart();
			int end = 0;
			while (end < text.Length && !char.IsWhiteSpace(text[end])) {
				end++;
			}
			rest = text.Substring(end).Trim();
			return text.Substring(0, end);
		}

		static GameObject Find(string objectName) {
			// An empty name is not looked up; it is reported as missing. Callers only have to
			// return on null, because the message is already printed.
			GameObject target = objectName.Length > 0 ? GameObject.Find(objectName) : null;
			if (target == null) {
				Console.WriteLine("no active object named \"" + objectName + "\"");
			}
			return target;
		}

		// The argument as the method takes it: an int, a uint, a float or a bool when its one parameter
		// is one, a string otherwise.
		static object Argument(GameObject target, string method, string text) {
			// The first one-parameter method of that name, on the first script that has one, picks
			// the type. With SetCount(int), "7" is passed as the int 7; with a string parameter or
			// no such method, it is passed as "7". A failed parse throws, and RunNextCommand
			// prints it.
			foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>()) {
				foreach (MethodInfo info in script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
					if (info.Name != method || info.GetParameters().Length != 1) {
						continue;
					}
					Type type = info.GetParameters()[0].ParameterType;
					if (type == typeof(int)) {
						return int.Parse(text, CultureInfo.InvariantCulture);
					} else if (type == typeof(uint)) {
						return uint.Parse(text, CultureInfo.InvariantCulture);
					} else if (type == typeof(float)) {
						return float.Parse(text, CultureInfo.InvariantCulture);
					} else if (type == typeof(bool)) {
						// bool.Parse takes "true" or "false" in any case, but not "1" or "0".
						return bool.Parse(text);
					}
					return text;
				}
			}
			return text;
		}

		// The Text components the engine would draw: enabled, on an active object, under no hidden
		// canvas.
		static void PrintTexts() {
			foreach (GameObject go in EngineHost.Objects) {
				// Null entries in EngineHost.Objects are skipped.
				if (go == null || !ActiveInHierarchy(go)) {
					continue;
				}
				Text text = go.GetComponent<Text>();
				if (text == null || !text.enabled || UnderHiddenCanvas(go)) {
					continue;
				}
				// Line breaks are shown as \n, so each text stays on one output line.
				Console.WriteLine(go.name + ": " + (text.text ?? "").Replace("\n", "\\n"));
			}
		}

		/// <summary>
		/// Walks up from the object through its parents, using activeSelf; one inactive ancestor is
		/// enough to hide the object.
		/// </summary>
		static bool ActiveInHierarchy(GameObject go) {
			for (Transform t = go.transform; t != null; t = t.parent) {
				if (!t.gameObject.activeSelf) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True when the object itself or any ancestor has a Canvas that is disabled.
		/// </summary>
		static bool UnderHiddenCanvas(GameObject go) {
			for (Transform t = go.transform; t != null; t = t.parent) {
				Canvas canvas = t.gameObject.GetComponent<Canvas>();
				if (canvas != null && !canvas.enabled) {
					return true;
				}
			}
			return false;
		}

		static void PrintUser() {
			GameObject scripts = GameObject.Find("scripts");
			ClientWork clientWork = scripts != null ? scripts.GetComponent<ClientWork>() : null;
			if (clientWork == null) {
				Console.WriteLine("no \"scripts\" object with ClientWork");
				return;
			}
			UserParams user = clientWork.user;
			Console.WriteLine("user: id " + user.userID + ", social network " + user.socialNetType + ", name " + user.name
				+ ", coins " + user.CoinsNum + ", wins " + user.Wins + ", fails " + user.Fails
				+ ", cups " + user.Cups + ", best tower " + user.maxTower);
		}
	}

	class Options {
		public int TcpPort = 8080;
		public int HttpPort = 8081;
		public string Version = "1.0";
		/// <summary>
		/// Null until the end of Parse, where it takes Version if --server-version was not given.
		/// </summary>
		public string ServerVersion;
		public SystemLanguage Language = SystemLanguage.English;
		public GooglePlayGames.PlayGamesPlatform.Account Google;
		public int Players;
		public VKPlugin.Account VK;
		public bool Help;

		/// <summary>
		/// Accepts both "--name value" and "--name=value". When an option is repeated, the last one
		/// wins.
		/// </summary>
		public static Options Parse(string[] args) {
			Options o = new Options();
			for (int i = 0; i < args.Length; i++) {
				string name = args[i];
				string value = null;
				int equals = name.IndexOf('=');
				// Only the first '=' splits, so in "--version=1.0=a" the value is "1.0=a". A '='
				// in the first position, or a name without "--", leaves the argument whole.
				if (name.StartsWith("--") && equals > 0) {
					value = name.Substring(equals + 1);
					name = name.Substring(0, equals);
				}
				// Help takes no value. In "--help=x", the x is dropped.
				if (name == "--help" || name == "-h") {
					o.Help = true;
					continue;
				}
				if (value == null) {
					if (i + 1 >= args.Length) {
						throw new ArgumentException(name + " needs a value");
					}
					// The next argument is taken as the value even if it starts with "--".
					// "--version --help" sets the version to "--help".
					value = args[++i];
				}
				switch (name) {
					case "--tcp-port":
						o.TcpPort = Port(name, value);
						break;
					case "--http-port":
						o.HttpPort = Port(name, value);
						break;
					case "--version":
						o.Version = value;
						break;
					case "--server-version":
						o.ServerVersion = value;
						break;
					case "--language":
						o.Language = ParseLanguage(value);
						break;
					case "--players":
						// The player count must be from 0 to 1000. It is parsed with the current
						// culture.
						if (!int.TryParse(value, out o.Players) || o.Players < 0 || o.Players > 1000) {
							throw new ArgumentException("--players: not a number of players: " + value);
						}
						break;
					case "--google":
						o.Google = GoogleAccount(value);
						break;
					case "--vk":
						o.VK = VKAccount(value);
						break;
					default:
						// An unknown name has already consumed its value before it is rejected. A
						// lone unknown name as the last argument is reported as needing a value
						// instead.
						throw new ArgumentException("unknown option " + name);
				}
			}
			if (o.ServerVersion == null) {
				o.ServerVersion = o.Version;
			}
			return o;
		}

		static SystemLanguage ParseLanguage(string value) {
			SystemLanguage language;
			int number;
			// Plain numbers are refused because Enum.TryParse accepts any integer, even one that
			// names no value. Names match ignoring case, so "russian" gives Russian.
			if (int.TryParse(value, out number) || !Enum.TryParse(value, true, out language)) {
				throw new ArgumentException("--language: not a system language: " + value);
			}
			return language;
		}

		// ID:NAME
		static GooglePlayGames.PlayGamesPlatform.Account GoogleAccount(string value) {
			// Only the first colon splits. "g1:Ann:B" gives id "g1" and name "Ann:B". An empty
			// name is allowed; an empty id is not.
			string[] parts = value.Split(':', 2);
			if (parts.Length < 2 || parts[0].Length == 0) {
				throw new ArgumentException("--google wants ID:NAME");
			}
			GooglePlayGames.PlayGamesPlatform.Account account = new GooglePlayGames.PlayGamesPlatform.Account();
			account.Id = parts[0];
			account.Name = parts[1];
			return account;
		}

		// ID:FIRST:LAST, the id a number as VK's are
		static VKPlugin.Account VKAccount(string value) {
			// At most three parts, so the last name may contain colons. "5:Ann:Lee" gives id 5,
			// "Ann" and "Lee". The first and last names may be empty.
			string[] parts = value.Split(':', 3);
			long id;
			if (parts.Length < 3 || !long.TryParse(parts[0], out id)) {
				throw new ArgumentException("--vk wants ID:FIRST:LAST with a numeric ID");
			}
			VKPlugin.Account account = new VKPlugin.Account();
			account.Id = id;
			account.FirstName = parts[1];
			account.LastName = parts[2];
			return account;
		}

		static int Port(string name, string value) {
			int port;
			// Only 1 to 65535 is accepted; 0 is refused.
			if (!int.TryParse(value, out port) || port <= 0 || port > 65535) {
				throw new ArgumentException(name + ": not a port: " + value);
			}
			return port;
		}
	}
}
