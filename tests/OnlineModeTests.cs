/*
 * Plays online matches: each test signs a client in, opens the online scene against the server's
 * bot or a player opponent, and drives turns by taking a stone, landing it and waiting for the
 * turn to pass. A bot move is awaited by polling the client's latest bot answer until the bot's
 * stone is held by the emulated mouse. Meanwhile any moving test tower has its test stone landed
 * and put to rest, so the bot's trials can end. A player opponent is played by sending its RPCs to
 * all, so they run on this client. Results are checked both on screen and in the server's stored
 * user.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static OnlineScene;
using static OnlineScenes;

/// <summary>The online match: against the server's bot, the result, the chat, a human opponent's RPCs, the tutorial.</summary>
public class OnlineModeTests
{
	// The bot's move: the server's answers it gets on the way (answer types), its stone in hand
	// (the emulated mouse), the trial drops of its test towers when the tower has two stones (none
	// land without trials).
	static GameObject BotTakesAStone(ClientWork client, List<byte> answers, List<TestTower> trials)
	{
		// Compared by reference: every new answer object the client stores counts once, so
		// repeated answers of one type are all recorded.
		Packet.GetBotMoveAnswer last = null;
		bool tried = false;
		Assert.True(Harness.RunUntil(() => {
			if (client.lastServerBotAnswer != last) {
				last = client.lastServerBotAnswer;
				answers.Add(last.header.answerType);
			}
			// The trial drop is done at most once per call and retried on each poll until some
			// tower was moving; with trials null it is skipped.
			if (!tried && trials != null)
				tried = TrialDrop(trials);
			GameObject raw = Raw();
			// The move is over once the bot's raw stone exists and is held by the emulated mouse;
			// ThinkTime bounds the wait.
			return raw != null && raw.GetComponent<stoneTransform>().flgMouseEmulate;
		}, ThinkTime));
		return Raw();
	}

	// Lands the test stones of the towers that are moving one (the engine's collision, then rest).
	static bool TrialDrop(List<TestTower> trials)
	{
		// Towers are found through their TestTower component and picked by the private state
		// printing as MOVE.
		var moving = EngineHost.Objects.Select(o => o.GetComponent<TestTower>()).Where(t => t != null && Get<object>(t, "state").ToString() == "MOVE").ToList();
		foreach (TestTower tower in moving) {
			GameObject platform = Get<GameObject>(tower, "test_platform");
			// The test stone gets the collision message as if it had hit the tower's test
			// platform.
			EngineHost.SendMessage(Get<GameObject>(tower, "testStoneToPlace"), "OnCollisionEnter2D", EngineHost.Collision(platform));
			// Every stone copied onto the platform is put to sleep, so the trial counts as at
			// rest.
			foreach (Transform copy in platform.transform)
				copy.GetComponent<Rigidbody2D>().Sleep();
			trials.Add(tower);
		}
		// True only when some tower was moving, which stops further trial drops in the caller.
		return moving.Count > 0;
	}

	[Fact]
	public void TheMatchAgainstTheBotTakesTheFeeAndPassesTheTurnsBetweenThePlayerAndTheServersBot()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			onlineMode game = Online(client, bot: true);

			WaitForTurn(game);
			// The stake's fee is taken at the start: the server holds 1000 - 100 = 900 coins.
			Assert.Equal(900u, ServerCoins(h, client));
			var answers = new List<byte>();
			var trials = new List<TestTower>();
			// Four moves by whoever has the turn; each one lands on the current top and adds one
			// placed stone.
			for (int move = 0; move < 4; move++) {
				bool player = PlayersTurn(game);
				GameObject stone = player ? PlayerTakesAStone() : BotTakesAStone(client, answers, trials);
				Assert.StartsWith("stone", stone.name);
				Land(stone, Top());
				TurnPasses(game, player);
				Assert.Equal(move + 1, Placed().Length);
			}
			// The first four distinct non-zero answer types, in order of arrival, must be 1, 2, 3,
			// 9; zeros are skipped and repeats count once.
			Assert.Equal(new byte[] { 1, 2, 3, 9 }, answers.Distinct().Where(a => a != 0).Take(4));
			Assert.NotEmpty(trials);
			// the placed stones have put their rotate handles away
			Assert.All(Placed(), s => Assert.False(s.transform.GetChild(0).gameObject.activeSelf));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void ThePlayersStoneTurnsByItsHandleTheOnlyOneShown()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			onlineMode game = Online(client, bot: false, type: 1);	// the creator starts
			WaitForTurn(game);
			GameObject stone = PlayerTakesAStone();
			Vector3 at = stone.transform.position;

			HostInput.Press(GameObject.Find("rotateRight"));	// by name, as the example's press
			// With the handle pressed, moving the pointer three units straight above the stone
			// turns it a quarter turn, within a tenth of a degree.
			HostInput.MoveTo(at.x, at.y + 3f);
			EngineHost.Frame();
			Assert.InRange(stone.transform.rotation.eulerAngles.z, 89.9f, 90.1f);
			HostInput.Release();
			Harness.AssertNoException();
		}
	}

	// The player's move if the bot does not start.
	static void UntilTheBotsTurn(onlineMode game)
	{
		WaitForTurn(game);
		if (PlayersTurn(game)) {
			Land(PlayerTakesAStone(), Top());
			TurnPasses(game, true);
		}
	}

	[Fact]
	public void AfterABotQuestionFailsTheBotAsksAgainAndPlaysItsTurn()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			onlineMode game = Online(client, bot: true);
			WaitForTurn(game);
			// If the bot starts, its first move is played so that the next turn is the player's.
			if (!PlayersTurn(game)) {
				Land(BotTakesAStone(client, new List<byte>(), new List<TestTower>()), Top());
				TurnPasses(game, false);
			}

			// on the player's turn the bot asks only whether it has a move: that question and its two
			// resends get bad answers, the operation fails and the client reconnects
			h.Server.CorruptNextAnswers(3);
			// Success is the server having accepted a second connection and the client being ready
			// again.
			Assert.True(Harness.RunUntil(() => h.Server.ConnectionsAccepted == 2 && client.IsReadyToWorkWithServer()));
			Land(PlayerTakesAStone(), Top());
			TurnPasses(game, true);

			Land(BotTakesAStone(client, new List<byte>(), null), Top());	// the server's move, no trial's
			TurnPasses(game, false);
			Harness.AssertNoException();
		}
	}

	// ---- the result ----

	[Fact]
	public void TheBotsStoneOnTheGroundGivesTheWinAndThePrizeThenThePlayerGoesBackToTheRoom()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h, cups: 5);
			onlineMode game = Online(client, bot: true);
			UntilTheBotsTurn(game);

			// The bot's stone lands on the ground instead of the tower.
			Land(BotTakesAStone(client, new List<byte>(), new List<TestTower>()), GameObject.Find("ground"));

			Assert.True(Shown("youWinLosePanel"));
			Assert.True(GameObject.Find("youWin").GetComponent<Animator>().enabled);
			Assert.Equal("ok", GameObject.Find("tools").GetComponent<utils>().GetHtmlFromUri(game.connectivityCheckURL));	// the page the win was checked on, as served
			Assert.True(GameObject.Find("coinGift").GetComponent<coinsGenerator>().win);
			Assert.Equal("180", GameObject.Find("bet2ChallengeText").GetComponent<Text>().text);
			Assert.Equal(1u, client.user.Wins);
			// Cups go from 5 to 7 on the win, on the client and on the server alike.
			Assert.Equal(7u, client.user.Cups);
			GameServer.ServerUser user = h.Server.FindUser(client.user.userID);
			// Server coins: 1000 at the start, 100 fee, 180 prize, so 1080; the server's update is
			// awaited.
			Assert.True(Harness.RunUntil(() => user.Coins == 1000 - 100 + 180));
			Assert.Equal(1u, user.Wins);
			Assert.Equal(7u, user.Cups);

			networkRoom search = Network();
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.Equal("room", Application.loadedLevelName);
			// Unity's overloaded equality reports the destroyed search object as null, which
			// Assert.Null would not.
			Assert.True(search == null);	// the room starts a new search object
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void ThePlayersOwnStoneOnTheGroundGivesTheLossThenTheRoom()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h, cups: 5);
			onlineMode game = Online(client, bot: true);
			WaitForTurn(game);
			if (!PlayersTurn(game)) {
				Land(BotTakesAStone(client, new List<byte>(), new List<TestTower>()), Top());
				TurnPasses(game, false);
			}

			Land(PlayerTakesAStone(), GameObject.Find("ground"));

			Assert.True(Shown("youWinLosePanel"));
			Assert.True(GameObject.Find("youLose").GetComponent<Animator>().enabled);
			// On the loss -1 cup is shown, cups go from 5 to 4, and the coins stay at 900 since
			// only the fee was taken.
			Assert.Equal("-1", GameObject.Find("betChallengeText").GetComponent<Text>().text);
			Assert.Equal(1u, client.user.Fails);
			Assert.Equal(4u, client.user.Cups);
			GameServer.ServerUser user = h.Server.FindUser(client.user.userID);
			Assert.True(Harness.RunUntil(() => user.Fails == 1));
			Assert.Equal(4u, user.Cups);
			Assert.Equal(900u, user.Coins);

			// The scene returns to the room by itself, waited for up to 31 seconds.
			Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "room", 31f));
			Harness.AssertNoException();
		}
	}

	[Theory]
	[InlineData(1, false, true, false)]		// the player's time runs out: lost
	[InlineData(2, false, true, true)]		// the opponent's time runs out: won
	[InlineData(2, false, false, false)]	// ... but the connectivity check fails: lost
	[InlineData(1, true, true, true)]		// the opponent leaves: won
	public void AgainstAPlayerTheTimeOrTheOpponentLeavingDecides(int side, bool opponentLeaves, bool connected, bool won)
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			// Side 1 is the creator, who starts, so with no move the player's own clock runs out;
			// side 2 waits on the opponent's clock.
			onlineMode game = Online(client, bot: false, type: side);
			if (!connected)
				game.connectivityCheckURL = "http://" + Harness.Host + ":1/clock";
			WaitForTurn(game);
			GameServer.ServerUser user = h.Server.FindUser(client.user.userID);

			if (opponentLeaves)
				EngineHost.Broadcast("OnPhotonPlayerDisconnected", new object[] { null });
			else
				EngineHost.Run(ThinkTime + 1f);

			Assert.True(Get<bool>(game, "showGOMenu"));
			Assert.Equal(won, GameObject.Find("youWin").GetComponent<Animator>().enabled);
			Assert.Equal(opponentLeaves, Shown("opponentDisconnected"));
			Assert.Equal(!won, GameObject.Find("youLose").GetComponent<Animator>().enabled);
			if (!opponentLeaves)
				Assert.Equal("00:00", (side == 1 ? game.player1TimerText : game.player2TimerText).text);
			// The server's record is awaited: a win brings the coins to 1080, a loss adds one
			// fail.
			Assert.True(Harness.RunUntil(() => won ? user.Wins == 1 && user.Coins == 1080 : user.Fails == 1));
			Harness.AssertNoException();
		}
	}

	// ---- a player opponent: its RPCs as they arrive here ----

	static void Rpc(GameObject target, string method, params object[] args)
	{
		// Sent to all, which includes this client, so the method runs here as the opponent's RPC
		// would.
		target.GetComponent<PhotonView>().RPC(method, PhotonTargets.All, args);
	}

	[Fact]
	public void APlayerOpponentsRPCsShowItsChooserPlaceItsStoneHandOverThePhysicsAndEndTheGame()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			onlineMode game = Online(client, bot: false, type: 2);	// the joiner: the creator starts
			WaitForTurn(game);
			Assert.False(PlayersTurn(game));
			GameObject script = game.gameObject;
			stonesChooserScript chooser = GameObject.Find("stoneChooserPanelOpponent").GetComponent<stonesChooserScript>();

			Rpc(script, "OpponentPlaceStone", new byte[] { 3, 1, 2 }, (byte)1);
			Assert.True(chooser.GetComponent<Image>().enabled);
			Assert.Equal(new byte[] { 3, 1, 2 }, chooser.GetCurrentStonesBytesArray());
			Assert.Equal(1, chooser.GetCurrentStoneID());
			Rpc(script, "OpponentPlaceStone", new byte[] { 3, 1, 2, 4 }, (byte)1);	// more stones than it holds
			// The array is taken as sent, all four stones.
			Assert.Equal(new byte[] { 3, 1, 2, 4 }, chooser.GetCurrentStonesBytesArray());
			Rpc(script, "HideStonesChooser");
			Assert.False(chooser.GetComponent<Image>().enabled);

			// its stone, instantiated by Photon, comes to rest where it says, then the turn passes
			GameObject stone = (GameObject)Object.Instantiate(EngineHost.Resources["stone1"]);
			EngineHost.Frame();
			// The stone is put at x 0.5 with its centre half a stone's height above the platform
			// top, as the position check shows.
			Rpc(stone, "CorrectTransform", 0.5f, PlatformTop + StoneHeight / 2, 10f, 1f, 0f, 0f, 0);
			Assert.Equal("Stone", stone.tag);
			Assert.Equal(new Vector3(0.5f, PlatformTop + StoneHeight / 2, 0), stone.transform.position);
			Assert.Equal("1", GameObject.Find("stoneCountText").GetComponent<Text>().text);
			// SetMove ends the opponent's move, after which the turn comes to the player.
			Rpc(stone, "SetMove");
			WaitForTurn(game);
			Assert.True(PlayersTurn(game));

			// the player's stone: the opponent takes the physics over, then hands the turn back
			Land(PlayerTakesAStone(), stone);
			Rpc(script, "OpponentTakePhysics");
			// While the opponent holds the physics, two seconds pass and the game still waits for
			// the stones to stop.
			EngineHost.Run(2f);
			Assert.Equal("WAITING_FOR_STOP_STONES", State(game));
			// This RPC ends that wait and passes the turn back to the opponent.
			Rpc(script, "EndOpponentTakedPhysicsMove");
			WaitForTurn(game);
			Assert.False(PlayersTurn(game));

			Rpc(GameObject.Find("playerState"), "Send", false, 2);	// its onlinePlayerState
			Assert.Equal(2, game.playerState);
			// The opponent's win shows the loss here and adds one fail on the server.
			Rpc(script, "OpponentWin", 1);
			Assert.True(GameObject.Find("youLose").GetComponent<Animator>().enabled);
			Assert.True(Harness.RunUntil(() => h.Server.FindUser(client.user.userID).Fails == 1));
			Harness.AssertNoException();
		}
	}

	// ---- the chat ----

	static readonly string[] Phrases = { "Hi", "Surrender!", "Master!", "Watch me do it!", "Good game", "Oops!", "ha ha!", "Fall!", "You're lucky!", "It’s over...", "Oh nooo!..", "To where?" };

	// The chat bubble shown on that player's panel, with its text ("" when none).
	static string Bubble(string panel)
	{
		// Bubbles are found by the chatMessage tag and matched by their parent's name.
		GameObject bubble = GameObject.FindGameObjectsWithTag("chatMessage").FirstOrDefault(b => b.transform.parent.gameObject.name == panel);
		return bubble == null ? "" : Child(bubble, "Text").GetComponent<Text>().text;
	}

	[Fact]
	public void ThePlayersPhraseShowsInABubbleAndTheBotsAnswerInAnotherBothGoneAfterFiveSeconds()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			onlineMode game = Online(client, bot: true);
			WaitForTurn(game);

			game.ShowChatTable();
			Assert.True(Shown("chatCloseButton"));
			GameObject content = Child(GameObject.Find("chatTable"), "content");
			// The twelve message buttons, numbered from 1, carry the phrases in table order.
			Assert.Equal(Phrases, Enumerable.Range(1, 12).Select(i => Child(Child(content, "messageButton" + i), "Text").GetComponent<Text>().text));
			// Button 5 holds Phrases[4], Good game.
			EngineHost.Click(Child(content, "messageButton5"));

			Assert.False(Shown("chatCloseButton"));
			Assert.True(Harness.RunUntil(() => Bubble("player1Panel") == "Good game", 1f));
			Assert.True(Harness.RunUntil(() => Bubble("player2Panel") == "Good game", 10f));	// the bot's, in a server answer
			Assert.True(Harness.RunUntil(() => GameObject.FindGameObjectsWithTag("chatMessage").Length == 0, 5.5f));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void APhraseFromAPlayerOpponentShowsInItsBubble()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			onlineMode game = Online(client, bot: false);
			WaitForTurn(game);

			// The phrase goes by its zero-based index: 7 is Phrases[7], Fall!, unlike the
			// one-based button names.
			game.GetComponent<PhotonView>().RPC("OpponentSendChatMessage", PhotonTargets.All, 7);

			Assert.True(Harness.RunUntil(() => Bubble("player2Panel") == "Fall!", 1f));
			Assert.Equal("", Bubble("player1Panel"));
			Harness.AssertNoException();
		}
	}

	// ---- the tutorial ----

	[Fact]
	public void TheFirstOnlineGameGoesThroughTheTutorialWhoseLastNextSavesItAndLoadsTheRoom()
	{
		using (var h = new Harness()) {
			utils tools = new GameObject("tools").AddComponent<utils>();	// the main menu's
			// Building the tutorial is hooked to its scene load, so the script and its screens
			// exist once the level changes.
			EngineHost.SceneLoader = level => {
				if (level == TutorialSceneName)
					BuildTutorial();
			};
			tools.PlayOneVsOneClick();
			Assert.Equal("tutorOnline", Application.loadedLevelName);
			EngineHost.Frame();
			tutorialOnlineScript tutorial = GameObject.Find("tutorialScript").GetComponent<tutorialOnlineScript>();
			Assert.Equal("Wins: 12", GameObject.Find("player2WinCountText").GetComponent<Text>().text);

			for (int screen = 0; screen < TutorialScreens; screen++) {
				Assert.Equal(screen, tutorial.currTutorialID);
				// Exactly one of the screen objects exists, the current one.
				Assert.Equal(new[] { "tutorial" + screen }, Enumerable.Range(0, TutorialScreens).Select(i => "tutorial" + i).Where(n => GameObject.Find(n) != null));
				// The coins panel shows on screens 0 and 1; the chat button shows from screen 2
				// on, except on screen 5.
				Assert.Equal(screen < 2, Shown("coinsPanel"));
				Assert.Equal(screen >= 2 && screen != 5, Shown("chatButton"));
				if (screen >= 2)
					Assert.Equal(screen == 4 ? "10" : "0", GameObject.Find("stoneCountText").GetComponent<Text>().text);
				Assert.Equal(0, EncryptedPlayerPrefs.GetInt("onlineTutorial", 0));
				tutorial.buttonNextClick();
				EngineHost.Frame();
			}

			Assert.Equal("room", Application.loadedLevelName);
			// The last Next saves the tutorial value 2 and the application's version.
			Assert.Equal(2, EncryptedPlayerPrefs.GetInt("onlineTutorial", 0));
			Assert.Equal(Application.version, EncryptedPlayerPrefs.GetString("tutorAppVersion", ""));
			new GameObject("tools").AddComponent<utils>().PlayOneVsOneClick();	// seen: straight to the room
			Assert.Equal("room", Application.loadedLevelName);
			Harness.AssertNoException();
		}
	}
}
