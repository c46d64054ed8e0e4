/*
 * Loads the main-menu scene through the Harness and steers it the way the game's buttons do.
 * Messages such as StartVKMode or StartGuestMode go to the menu object, and then frames run until
 * a named object is shown or the client is ready. Plug-in statics (VKPlugin, PlayGamesPlatform)
 * are set before the menu starts to decide who can sign in. Results are checked on both the
 * client's UserParams and the server's ServerUser records, and saved settings through
 * EncryptedPlayerPrefs. Reflection resets the scripts' private statics, so every test sees the
 * menu as a fresh process would.
 */
using System;
using System.Reflection;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The main menu's jobs through the main-menu scene as the example builds it, against the
/// server stand-in: VK and Google Play sign-in, sign-out, the forced update, the sound setting, quit,
/// the Russian texts and the changes ClientWork saved while the server was away; and their error paths.
/// </summary>
public class MainMenuTests : IDisposable
{
	const string StoreURL = "https://play.google.com/store/apps/details?id=com.ixnevo.towerstones";

	// The scripts' statics live as long as the process, as in the game; each test starts as the game
	// does in a new process, and leaves no Russian table or muted volume to the tests after it.
	public MainMenuTests()
	{
		FreshProcess();
	}

	public void Dispose()
	{
		FreshProcess();
	}

	static void FreshProcess()
	{
		stats.data = new statData();
		// flgFirstShow and localizationDict_ are private statics reached by reflection: the flag
		// is put back to true and the cached text table to null, so no language table from an
		// earlier test is reused.
		typeof(mainMenuScript).GetField("flgFirstShow", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
		typeof(localizationScript).GetField("localizationDict_", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	/// <summary>The game closes and starts again on this device: the saved settings stay, the server keeps its users.</summary>
	static GameObject Restart(Harness h)
	{
		EngineHost.Reset();
		FreshProcess();
		return h.MainMenu();
	}

	static ClientWork Client()
	{
		return GameObject.Find("scripts").GetComponent<ClientWork>();
	}

	static bool Shown(string name)
	{
		GameObject go = GameObject.Find(name);
		// An object with an Image counts as shown when that Image is enabled; otherwise its Text
		// decides, and a name that is not found, or an object with neither component, throws
		// NullReferenceException.
		return go.GetComponent<Image>() != null ? go.GetComponent<Image>().enabled : go.GetComponent<Text>().enabled;
	}


	static bool DialogOpen()
	{
		return GameObject.Find(MainMenuScene.DialogBoxName).GetComponent<Canvas>().enabled;
	}

	/// <summary>The menu past the sign-in: connected, with the wheel (a new player's) or the game modes shown.</summary>
	static bool InMenu()
	{
		return Client().IsReadyToWorkWithServer() && (Shown("Wheel") || Shown("singleOnlinePanel"));
	}

	static GameObject AtSignInChoice(Harness h)
	{
		GameObject menu = h.MainMenu();
		Assert.True(Harness.RunUntil(() => Shown("enterChoosePanel")));
		return menu;
	}


	static bool Logged(string text)
	{
		// The scan holds the lock on Logs so the list cannot change while Exists walks it;
		// OpenedURLs is read the same way further down.
		lock (EngineHost.Logs)
			return EngineHost.Logs.Exists(line => line.Contains(text));
	}

	static int SavedSocialNet()
	{
		// -1 means no network was ever saved; the tests expect 1 after VK, 2 after Google Play and
		// 0 after signing out.
		return EncryptedPlayerPrefs.GetInt("socialNet", -1);
	}

	// Sign in with VK.
	[Fact]
	public void VKSignInConnectsAsTheVKPlayer()
	{
		using (var h = new Harness()) {
			VKPlugin.SignInAccount = new VKPlugin.Account { Id = 4242, FirstName = "Ivan", LastName = "Petrov" };
			GameObject menu = AtSignInChoice(h);

			EngineHost.SendMessage(menu, "StartVKMode");
			Assert.True(Harness.RunUntil(InMenu));

			UserParams user = Client().user;
			Assert.Equal(1, user.socialNetType);
			Assert.Equal("4242", user.socialNetURL);
			Assert.Equal("Ivan Petrov", user.socialNetName);
			// The picture URL is the plug-in's prefix plus the id and .png, so account 4242 gives
			// the prefix followed by 4242.png.
			Assert.Equal(VKPlugin.PhotoURLPrefix + "4242.png", user.socialNetPictureURL);
			ServerUser server = h.Server.FindUserBySocialID(1, "4242");
			Assert.Equal(user.userID, server.UserID);
			Assert.Equal("Ivan Petrov", server.Name);
			Assert.Equal(user.socialNetPictureURL, server.PictureURL);
			Assert.Equal(1, SavedSocialNet());
			// The avatar texture arrives after the sign-in has finished, so it gets its own wait.
			Assert.True(Harness.RunUntil(() => user.socialNetPictureTexture != null));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void VKAccountLoggedInAtStartSignsInWithoutAButton()
	{
		using (var h = new Harness()) {
			VKPlugin.SignInAccount = new VKPlugin.Account { Id = 77, FirstName = "Olga", LastName = "Ivanova" };
			VKPlugin.LoggedIn = true;
			h.MainMenu();

			Assert.True(Harness.RunUntil(InMenu));
			Assert.Equal("Olga Ivanova", Client().user.socialNetName);
			Assert.Equal(Client().user.userID, h.Server.FindUserBySocialID(1, "77").UserID);
			Harness.AssertNoException();
		}
	}

	/// <summary>The login gives no id (answer null: the stand-in signs nobody in), or the user look-up
	/// answers without a user (the test answers as the plug-in would, before the stand-in's own answer).</summary>
	[Theory]
	[InlineData(null)]
	[InlineData("{\"error\":{\"error_code\":5,\"error_msg\":\"User authorization failed\"}}")]
	[InlineData("{\"response\":[]}")]
	[InlineData("{\"response\":[{\"first_name\":\"Ivan\"}]}")]
	public void VKAnswerWithoutAUserReturnsToTheSignInChoice(string paramsAnswer)
	{
		using (var h = new Harness()) {
			if (paramsAnswer != null)
				VKPlugin.SignInAccount = new VKPlugin.Account { Id = 4242, FirstName = "Ivan" };
			GameObject menu = AtSignInChoice(h);

			EngineHost.SendMessage(menu, "StartVKMode");
			if (paramsAnswer != null) {
				// Once socialNetType reads 1, the test sends its own look-up answer to the menu
				// and expects the error to be logged.
				Assert.True(Harness.RunUntil(() => Client().user.socialNetType == 1));	// the login answered, the look-up is on its way
				EngineHost.SendMessage(menu, "GetParamsFromVKResult", paramsAnswer);
				Assert.True(Logged("Get VK params error"));
			}
			// Two seconds of frames give the menu time to fall back before the checks; in every
			// case no server user may exist for VK id 4242.
			EngineHost.Run(2f);

			Assert.True(Shown("enterChoosePanel"));
			Assert.False(Client().IsConnectedToServer());
			Assert.Null(h.Server.FindUserBySocialID(1, "4242"));
			Harness.AssertNoException();
		}
	}

	// Sign in with Google Play.
	[Fact]
	public void GooglePlaySignInConnectsAsTheGooglePlayer()
	{
		using (var h = new Harness()) {
			// The picture is served from the test server's HTTP port, so the texture download
			// waited on below can complete.
			string picture = "http://" + Harness.Host + ":" + h.Server.HttpPort + "/avatar/google-g17.png";
			GooglePlayGames.PlayGamesPlatform.SignInAccount = new GooglePlayGames.PlayGamesPlatform.Account { Id = "g17", Name = "Anna", ImageUrl = picture };
			GameObject menu = AtSignInChoice(h);

			EngineHost.SendMessage(menu, "StartGooglePlusMode");
			Assert.True(Harness.RunUntil(InMenu));

			UserParams user = Client().user;
			Assert.Equal(2, user.socialNetType);
			Assert.Equal("g17", user.socialNetURL);
			Assert.Equal("Anna", user.socialNetName);
			Assert.Equal(picture, user.socialNetPictureURL);
			ServerUser server = h.Server.FindUserBySocialID(2, "g17");
			Assert.Equal(user.userID, server.UserID);
			Assert.Equal("Anna", server.Name);
			Assert.Equal(2, SavedSocialNet());
			Assert.True(Harness.RunUntil(() => user.socialNetPictureTexture != null));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void GooglePlaySavedAsTheNetworkSignsInAtTheNextStart()
	{
		using (var h = new Harness()) {
			GooglePlayGames.PlayGamesPlatform.SignInAccount = new GooglePlayGames.PlayGamesPlatform.Account { Id = "g17", Name = "Anna" };
			EngineHost.SendMessage(AtSignInChoice(h), "StartGooglePlusMode");
			Assert.True(Harness.RunUntil(InMenu));
			uint userID = Client().user.userID;

			Restart(h);
			Assert.True(Harness.RunUntil(InMenu));
			Assert.Equal(2, Client().user.socialNetType);
			// The same userID after the restart shows that the saved network 2 signed the same
			// player in again, with no button pressed.
			Assert.Equal(userID, Client().user.userID);
			Harness.AssertNoException();
		}
	}

	[Theory]
	[InlineData("")]
	[InlineData("a.png")]
	public void GooglePlayPictureShorterThanSevenCharactersCountsAsNone(string picture)
	{
		using (var h = new Harness()) {
			GooglePlayGames.PlayGamesPlatform.SignInAccount = new GooglePlayGames.PlayGamesPlatform.Account { Id = "g17", Name = "Anna", ImageUrl = picture };
			EngineHost.SendMessage(AtSignInChoice(h), "StartGooglePlusMode");

			Assert.True(Harness.RunUntil(InMenu));
			Assert.Null(Client().user.socialNetPictureURL);
			Assert.Equal("", h.Server.FindUserBySocialID(2, "g17").PictureURL);
			Harness.AssertNoException();
		}
	}

	/// <summary>No account on the device: from the button, or at start when Google Play is the saved network.</summary>
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void GooglePlaySignInFailureReturnsToTheSignInChoice(bool atStart)
	{
		using (var h = new Harness()) {
			// With 2 saved as the network and no account set, the menu tries Google Play by itself
			// at start and fails without any button press.
			if (atStart)
				EncryptedPlayerPrefs.SetInt("socialNet", 2);
			GameObject menu = AtSignInChoice(h);
			if (!atStart)
				EngineHost.SendMessage(menu, "StartGooglePlusMode");
			EngineHost.Run(2f);

			Assert.True(Shown("enterChoosePanel"));
			Assert.False(Client().IsConnectedToServer());
			Assert.Empty(h.Server.Users);
			Harness.AssertNoException();
		}
	}

	// Sign out. The other network's sign-out does nothing.
	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void SignOutReturnsToTheSignInChoiceAsNobody(int network)
	{
		using (var h = new Harness()) {
			VKPlugin.SignInAccount = new VKPlugin.Account { Id = 4242, FirstName = "Ivan", LastName = "Petrov" };
			GooglePlayGames.PlayGamesPlatform.SignInAccount = new GooglePlayGames.PlayGamesPlatform.Account { Id = "g17", Name = "Anna" };
			GameObject menu = AtSignInChoice(h);
			EngineHost.SendMessage(menu, network == 1 ? "StartVKMode" : "StartGooglePlusMode");
			Assert.True(Harness.RunUntil(InMenu));

			// The other network's sign-out is sent first, and a second later the menu must still
			// be signed in; only the matching sign-out (1 gives ExitFromVK, 2 gives
			// ExitFromGooglePlus) may leave it.
			EngineHost.SendMessage(menu, network == 1 ? "ExitFromGooglePlus" : "ExitFromVK");
			EngineHost.Run(1f);
			Assert.True(InMenu());

			EngineHost.SendMessage(menu, network == 1 ? "ExitFromVK" : "ExitFromGooglePlus");
			Assert.True(Harness.RunUntil(() => Shown("enterChoosePanel")));
			if (network == 1)
				Assert.False(VKPlugin.LoggedIn);
			else
				Assert.Equal("Unknown", Social.localUser.userName);
			Assert.Equal(0, SavedSocialNet());
			Assert.Equal(0, Client().user.socialNetType);
			Assert.Equal("", Client().user.socialNetName);
			Assert.False(Client().IsConnectedToServer());
			// After signing out, the client is disconnected but reports that it is ready to
			// connect again, and the server's online count falls back to 0.
			Assert.True(Client().AreYouReadToConnectToServer());
			Assert.True(Harness.RunUntil(() => h.Server.PlayersOnline == 0));
			Harness.AssertNoException();
		}
	}

	// Forced update, told by the server list, or by the game server when the list lags behind it.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void NewerServerVersionShowsTheUpdatePanelWhoseButtonOpensTheStore(bool listLagsBehind)
	{
		using (var h = new Harness(new ServerOptions { Version = "1.1" })) {
			EngineHost.Version = "1.0";
			if (listLagsBehind)
				h.Server.Options.Version = "1.0";
			GameObject menu = h.MainMenu();
			if (listLagsBehind) {
				Assert.True(Harness.RunUntil(() => Shown("enterChoosePanel")));
				EngineHost.SendMessage(menu, "StartGuestMode");
			}

			Assert.True(Harness.RunUntil(() => Shown("needToUpdatePanel")));
			Assert.True(Shown("updateButtonText"));
			Assert.False(Shown("enterChoosePanel"));
			Assert.False(Shown("singleOnlinePanel"));
			Assert.True(Client().NeedToUpdateNow());

			// GoToUpdateAppURL goes to the tools object, and the store page must be the only URL
			// opened.
			EngineHost.SendMessage(GameObject.Find("tools"), "GoToUpdateAppURL");
			lock (EngineHost.OpenedURLs)
				Assert.Equal(new[] { StoreURL }, EngineHost.OpenedURLs);
			Harness.AssertNoException();
		}
	}

	// Sound off, kept through quitting and the next start, then on again.
	[Fact]
	public void SoundOffIsKeptAcrossARestart()
	{
		using (var h = new Harness()) {
			GameObject menu = AtSignInChoice(h);
			EngineHost.SendMessage(menu, "StartGuestMode");
			Assert.True(Harness.RunUntil(InMenu));
			EngineHost.SendMessage(menu, "HideWheelOfFortune");
			Assert.True(Shown("volumeOnButton"));

			SetVolume(menu, 0f);
			Assert.False(Shown("volumeOnButton"));
			Assert.True(Shown("volumeOffButton"));
			Assert.True(Shown("volumeOffText"));
			AudioSource sfx = GameObject.Find("sfx").GetComponent<AudioSource>();
			AudioSource music = GameObject.Find("music").GetComponent<AudioSource>();
			// Volume 0 both zeroes and mutes the sound-effects source and mutes the music source.
			Assert.Equal(0f, sfx.volume);
			Assert.True(sfx.mute);
			Assert.True(music.mute);

			// Escape opens the quit dialog on the next frame and Yes requests the quit, so the
			// restart below follows a real quit.
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			EngineHost.Click(GameObject.Find("DialogBoxYesButton"));
			Assert.True(EngineHost.QuitRequested);

			// The restart keeps EncryptedPlayerPrefs, so the new scene's sources are already at 0
			// and muted before anyone signs in.
			menu = Restart(h);
			Assert.True(Harness.RunUntil(() => Shown("enterChoosePanel")));
			sfx = GameObject.Find("sfx").GetComponent<AudioSource>();
			Assert.Equal(0f, sfx.volume);
			Assert.True(sfx.mute);
			Assert.True(GameObject.Find("music").GetComponent<AudioSource>().mute);
			EngineHost.SendMessage(menu, "StartGuestMode");
			Assert.True(Harness.RunUntil(InMenu));
			EngineHost.SendMessage(menu, "HideWheelOfFortune");
			Assert.True(Shown("volumeOffButton"));
			Assert.False(Shown("volumeOnButton"));

			SetVolume(menu, 1f);
			Assert.True(Shown("volumeOnButton"));
			Assert.False(Shown("volumeOffButton"));
			Assert.False(sfx.mute);
			// The saved volume is 1 after switching back on; the -1 default would show that
			// nothing was saved.
			Assert.Equal(1f, EncryptedPlayerPrefs.GetFloat("volume", -1f));
			Harness.AssertNoException();
		}
	}

	// What the settings buttons call.
	static void SetVolume(GameObject menu, float volume)
	{
		// The tools object sets the volume, then CheckVolume makes the menu's on and off buttons
		// match it.
		EngineHost.SendMessage(GameObject.Find("tools"), "SetAudioVolume", volume);
		EngineHost.SendMessage(menu, "CheckVolume");
	}

	// Quit.
	[Fact]
	public void EscapeAsksToQuitAndYesQuits()
	{
		using (var h = new Harness()) {
			AtSignInChoice(h);

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.True(DialogOpen());
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.True(DialogOpen());		// a second Escape leaves it open
			EngineHost.Click(GameObject.Find("DialogBoxNoButton"));
			Assert.False(DialogOpen());
			Assert.False(EngineHost.QuitRequested);

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			EngineHost.Click(GameObject.Find("DialogBoxYesButton"));
			Assert.True(EngineHost.QuitRequested);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void EscapeIsIgnoredWhileTheWheelIsShown()
	{
		using (var h = new Harness()) {
			EngineHost.SendMessage(AtSignInChoice(h), "StartGuestMode");
			Assert.True(Harness.RunUntil(() => Client().IsReadyToWorkWithServer() && Shown("Wheel")));

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.False(DialogOpen());
			Assert.True(Shown("Wheel"));
		}
	}

	// The texts in Russian for Russian, Ukrainian and Belarusian systems; English stays.
	[Theory]
	[InlineData(SystemLanguage.Russian, "Играть как гость", "Вход через:", "Да", "Соединение с VK")]
	[InlineData(SystemLanguage.Ukrainian, "Играть как гость", "Вход через:", "Да", "Соединение с VK")]
	[InlineData(SystemLanguage.Belarusian, "Играть как гость", "Вход через:", "Да", "Соединение с VK")]
	[InlineData(SystemLanguage.English, "Play as a guest", "Log in through:", "Yes", "Connecting to VK")]
	public void MenuTextsFollowTheSystemLanguage(SystemLanguage language, string guest, string logIn, string yes, string connectingToVK)
	{
		using (var h = new Harness()) {
			// The language is set before the menu loads; the VK connecting text is read straight
			// after StartVKMode, without running a frame.
			EngineHost.SystemLanguage = language;
			GameObject menu = AtSignInChoice(h);

			Assert.Equal(guest, Harness.TextOf("guestButtonText"));
			Assert.Equal(logIn, Harness.TextOf("logInThroughText"));
			Assert.Equal(yes, Harness.TextOf("DialogBoxYesButtonText"));
			VKPlugin.SignInAccount = new VKPlugin.Account { Id = 4242 };
			EngineHost.SendMessage(menu, "StartVKMode");
			Assert.Equal(connectingToVK, Harness.TextOf("checkInternetConnectionText"));
			Harness.AssertNoException();
		}
	}

	// Changes ClientWork saved while the server was away.
	const string CoinChange = "Type", ParamsChange = "Params", Purchase = "Param";

	static void SaveWhileAway(ClientWork client, string change)
	{
		switch (change) {
		case CoinChange:
			// Each send returns false while the client is disconnected, and the change must then
			// sit under its key.
			Assert.False(client.SendSubCreditsToSaveTower(100));
			break;
		case ParamsChange:
			Assert.False(client.SendSetParams(17, 1));
			break;
		case Purchase:
			Assert.False(client.SendPurchase(5000, 1700000000, "coins_5000", "{\"receipt\":1}"));
			break;
		}
		Assert.True(EncryptedPlayerPrefs.HasKey(change));
	}

	[Theory]
	[InlineData(CoinChange)]
	[InlineData(ParamsChange)]
	[InlineData(Purchase)]
	public void ChangeSavedWhileTheServerWasAwayIsSentWhenTheClientIsReadyAgain(string change)
	{
		using (var h = new Harness()) {
			GameObject menu = AtSignInChoice(h);
			EngineHost.SendMessage(menu, "StartGuestMode");
			Assert.True(Harness.RunUntil(InMenu));
			ClientWork client = Client();
			ServerUser server = h.Server.FindUser(client.user.userID);

			h.Server.Stop();
			// The server stops before the client is cut off, so its reconnects fail and the change
			// stays saved through ten seconds of frames.
			client.TestDisconnect();
			SaveWhileAway(client, change);
			EngineHost.Run(10f);
			Assert.True(EncryptedPlayerPrefs.HasKey(change));
			h.Server.Start();

			Assert.True(Harness.RunUntil(() => client.IsReadyToWorkWithServer() && !EncryptedPlayerPrefs.HasKey(change), 90f));
			if (change == CoinChange)
				Assert.Equal(900u, server.Coins);
			if (change == ParamsChange)
				Assert.Equal(17, server.MaxTower);
			Assert.Equal(server.Coins, client.user.CoinsNum);
			Harness.AssertNoException();
		}
	}

	/// <summary>A guest's change was saved while away, and another player signs in next on this client.</summary>
	[Theory]
	[InlineData(CoinChange)]
	[InlineData(ParamsChange)]
	[InlineData(Purchase)]
	public void ChangeSavedForAnotherPlayerIsDroppedUnsent(string change)
	{
		using (var h = new Harness()) {
			ClientWork client = h.AddClient();
			Assert.True(Harness.Connect(client));
			uint guestID = client.user.userID;
			client.TestDisconnect();
			SaveWhileAway(client, change);

			// Giving the disconnected client a VK type and id makes its next sign-in a different
			// player, whose userID must differ from the guest's.
			client.user.socialNetType = 1;
			client.user.socialNetURL = "4242";
			// Frames are counted from here, so only the reconnect's frames are compared.
			int frames = h.Server.FramesReceived;
			Assert.True(Harness.RunUntil(client.IsReadyToWorkWithServer, 90f));

			Assert.NotEqual(guestID, client.user.userID);
			Assert.False(EncryptedPlayerPrefs.HasKey(change));
			Assert.Equal(frames + 2, h.Server.FramesReceived);	// auth and params only
			// The guest's record keeps its starting 1000 coins and a MaxTower of 0, so nothing
			// saved for it reached the server.
			Assert.Equal(1000u, h.Server.FindUser(guestID).Coins);
			Assert.Equal(0, h.Server.FindUser(guestID).MaxTower);
		}
	}

	[Fact]
	public void CoinChangeThatNoLongerAddsUpIsDroppedUnsent()
	{
		using (var h = new Harness()) {
			ClientWork client = h.AddClient();
			Assert.True(Harness.Connect(client));
			client.TestDisconnect();
			SaveWhileAway(client, CoinChange);
			h.Server.FindUser(client.user.userID).Coins = 500;	// the coins changed on the server meanwhile
			int frames = h.Server.FramesReceived;

			// The coin change was saved against a 1000-coin balance; with 500 now on the server it
			// no longer adds up, so only auth and params are sent and the client takes the
			// server's 500.
			Assert.True(Harness.RunUntil(client.IsReadyToWorkWithServer, 90f));
			Assert.False(EncryptedPlayerPrefs.HasKey(CoinChange));
			Assert.Equal(frames + 2, h.Server.FramesReceived);
			Assert.Equal(500u, client.user.CoinsNum);
		}
	}
}
