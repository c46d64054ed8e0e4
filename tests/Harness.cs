using System;
using System.IO;
using GameServer;
using UnityEngine;

/// <summary>
/// Each test starts from an empty engine, signed-out plug-ins, its own PlayerPrefs folder and a fresh
/// server stand-in on loopback (STONETOWER_TEST_HOST picks another loopback address, 127.0.0.1 by
/// default, so that two test runs on one machine do not meet).
/// </summary>
public class Harness : IDisposable
{
	public static readonly string Host = Environment.GetEnvironmentVariable("STONETOWER_TEST_HOST") ?? "127.0.0.1";
	public readonly Server Server;
	readonly string dataPath = Path.Combine(Path.GetTempPath(), "stonetower-tests", Guid.NewGuid().ToString("N"));

	// The frames run on a pool thread and time is simulated: with the pool at its minimum (the
	// cores), the server stand-in's and ClientWork's callbacks can wait long enough in real time for
	// the scripts' simulated time-outs to expire.
	static Harness()
	{
		System.Threading.ThreadPool.SetMinThreads(32, 32);
	}

	public Harness() : this(new ServerOptions())
	{
	}

	public Harness(ServerOptions options)
	{
		EngineHost.Reset();
		EngineHost.PersistentDataPath = dataPath;
		VKPlugin.Reset();
		GooglePlayGames.PlayGamesPlatform.Reset();
		Unibiller.Reset();
		PhotonNetwork.Reset();
		options.Host = Host;
		Server = new Server(options);
		Server.Start();
	}

	/// <summary>The "scripts" object as the scenes hold it, with ClientWork pointed at the server stand-in.</summary>
	public ClientWork AddClient()
	{
		ClientWork client = new GameObject("scripts").AddComponent<ClientWork>();
		client.serverListURL = Server.ServerListURL;
		return client;
	}

	/// <summary>The main-menu scene as the example builds it, pointed at the server stand-in; returns the
	/// "mainMenuScript" object. The scene's scripts connect on their own as the frames run.</summary>
	public GameObject MainMenu()
	{
		MainMenuScene.PointAtServer(Host, Server.HttpPort);
		return MainMenuScene.Build();
	}

	/// <summary>The main menu's "sfx" object, kept across scenes.</summary>
	public static void Sfx()
	{
		GameObject sfx = new GameObject("sfx");
		sfx.AddComponent<AudioSource>();
		sounds s = sfx.AddComponent<sounds>();
		s.stonePlace = s.stoneFall = s.gameOver = s.searchPlayerOnline = s.coinGift = s.click = new AudioClip[] { new AudioClip() };
		UnityEngine.Object.DontDestroyOnLoad(sfx);
	}

	/// <summary>Connects as the main menu does once the server list is read; false when it is not.</summary>
	public static bool Connect(ClientWork client, float seconds = 30f)
	{
		return RunUntil(client.AreYouReadToConnectToServer, seconds) && client.TryToConnectToServerIfReady() && RunUntil(client.IsReadyToWorkWithServer, seconds);
	}

	/// <summary>No script threw: the engine logs what a script's message throws and goes on.</summary>
	public static void AssertNoException()
	{
		lock (EngineHost.Logs)
			Xunit.Assert.DoesNotContain(EngineHost.Logs, line => line.Contains("Exception"));
	}

	/// <summary>The text of the scene's Text object of that name.</summary>
	public static string TextOf(string name)
	{
		return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;
	}

	public static bool RunUntil(Func<bool> condition, float seconds = 30f)
	{
		return EngineHost.RunUntil(condition, seconds);
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Server.Dispose();
		try {
			Directory.Delete(dataPath, true);
		} catch (IOException) {
		}
	}
}
