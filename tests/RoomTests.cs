/*
 * Drives the room scene after a sign-in: stake buttons built from the server's bets, a stake click
 * that starts the search, and what follows: the server's bot after the wait, a refusal, the store,
 * or a player opponent whose RPCs are sent to all on the loadLevelSync object. Progress is read
 * from networkRoom's state names and from which panels are shown. The networkRoom object is
 * expected to outlive the change into the online scene, so its opponent values are checked there.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static OnlineScene;

/// <summary>The lobby of the online mode: the stakes, the search for an opponent, the review reward.</summary>
public class RoomTests
{
	[Fact]
	public void LobbyBuildsAStakeButtonPerBetAndEscapeGoesBackToTheMainMenu()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			RoomWithStakes();

			var buttons = StakeButtons();
			for (int i = 0; i < buttons.Count; i++) {
				// Buttons follow the server's bet list in order.
				GameServer.Bet bet = GameServer.Server.Bets[i];
				Assert.Equal("Fee: " + bet.Fee, Child(buttons[i], "betFee").GetComponent<Text>().text);
				Assert.Equal(bet.Prize.ToString(), Child(buttons[i], "betPrize").GetComponent<Text>().text);
				Assert.Equal(bet.WinCups.ToString(), Child(buttons[i], "winCups").GetComponent<Text>().text);
				Assert.Equal("Fail: -" + bet.LoseCups, Child(buttons[i], "loseCups").GetComponent<Text>().text);
			}
			// a stake that needs cups is off for a new player (no cups), the server's inactive one too
			Assert.Equal(new[] { true, false, false, false, false }, buttons.Select(b => b.GetComponent<Button>().enabled));
			Assert.Equal(client.user.name, GameObject.Find("player1NameText").GetComponent<Text>().text);
			Assert.False(Shown("gameOverFogFromHighToLow"));

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.Equal("mainMenu", Application.loadedLevelName);
			// The search object is gone on the main menu.
			Assert.Null(Find("unityNetwork"));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void AStakeSearchesThenPlaysTheServersBotInTheOnlineScene()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			RoomWithStakes();
			networkRoom net = Network();

			EngineHost.Click(StakeButtons()[0]);
			// Real time, used to measure the length of the search.
			float searchStart = Time.realtimeSinceStartup;
			Assert.True(Shown("challengeBackImage"));
			// The player is counted online once the Photon room exists.
			Assert.True(Harness.RunUntil(() => PhotonNetwork.room != null && Shown("playersOnlineText")));
			Assert.Equal("Players Online: 1", GameObject.Find("playersOnlineText").GetComponent<Text>().text);
			Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "online", 30f));

			// More than 9 seconds pass before the bot game starts.
			Assert.True(Time.realtimeSinceStartup - searchStart > 7f + 2f);
			Assert.True(client.user.flgPlayWithBot);
			// Playing the bot ends the Photon connection.
			Assert.False(PhotonNetwork.connected);
			// The same networkRoom carries over into the online scene.
			Assert.Same(net, Network());
			// It holds the first stake, fee 50, and the bot's values; with no name the bot's id is
			// shown.
			Assert.Equal(50u, Get<Packet.GetBetsAnswerBetDcr>(net, "betDcr").betSum);
			Assert.Equal(900001u, net.player2Params.userID);
			Assert.Equal(31u, net.player2Params.Wins);
			Assert.Equal("900001", net.player2NameText.text);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void BackingOutOfTheSearchShowsTheStakesAndTheNextStakePlaysTheBot()
	{
		using (var h = new Harness()) {
			SignIn(h);
			RoomWithStakes();
			EngineHost.Click(StakeButtons()[0]);
			Assert.True(Harness.RunUntil(() => PhotonNetwork.room != null));

			// Escape during the search; two seconds later the stakes show again without the error
			// text.
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Run(2f);
			Assert.True(Shown("bidsBackground"));
			Assert.False(Shown("somethingWrongTryAgainText"));

			// A second stake after backing out still reaches the bot.
			EngineHost.Click(StakeButtons()[0]);
			Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "online", 30f));
			Assert.Equal(900001u, Network().player2Params.userID);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void WithCoinsShortOfTheFeeTheServerRefusesTheBotAndTheSearchSaysSomethingWentWrong()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			RoomWithStakes();
			h.Server.FindUser(client.user.userID).Coins = 20;	// spent elsewhere since the sign-in

			// The client's own count still covers the fee, so the search starts and the server
			// refuses the bot.
			EngineHost.Click(StakeButtons()[0]);

			Assert.True(Harness.RunUntil(() => Shown("somethingWrongTryAgainText"), 30f));
			Assert.True(Shown("randomBackButton"));
			// The refusal is kept as a non-zero server error in the bot answer.
			Assert.NotEqual(0, client.user.botAnswer.serverError);
			// Ten more seconds change nothing: still the room and no Photon room.
			EngineHost.Run(10f);
			Assert.Equal("room", Application.loadedLevelName);
			Assert.Null(PhotonNetwork.room);

			EngineHost.PressKey(KeyCode.Escape);	// back from the search to the stakes
			EngineHost.Frame();
			Assert.False(Shown("challengeBackImage"));
			Assert.True(Shown("bidsBackground"));
			Assert.Equal("room", Application.loadedLevelName);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void WithCoinsShortOfTheFeeTheLobbyOffersTheStoreInsteadOfSearching()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h, coins: 40);
			RoomWithStakes();

			EngineHost.Click(StakeButtons()[0]);	// 50 coins
			EngineHost.Run(1f);

			// The client's 40 coins are under the fee of 50, so the store offer shows and neither
			// search nor connection starts.
			Assert.True(Shown("noMoneyBackgroundImage"));
			Assert.False(Shown("challengeBackImage"));
			Assert.False(PhotonNetwork.connected);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void TheReviewRewardAddsTheCoinsAndSetsTheReviewedFlag()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h, wins: 7, fails: 3);
			roomScript room = RoomWithStakes();
			Assert.NotNull(GameObject.Find("reviewImage"));

			// Opening the offer shows the back image in place of the face.
			room.reviewImageClick();
			Assert.True(Shown("backImage"));
			Assert.False(Shown("faceImage"));
			room.reviewClick();

			// The reward is awaited on the server, which ends with 1500 coins and bit 2 of the
			// flags set.
			Assert.True(Harness.RunUntil(() => ServerCoins(h, client) == 1500));
			Assert.Equal(2, h.Server.FindUser(client.user.userID).Flags & 2);
			Assert.True(client.user.userReviewed);
			// The store page is opened and the offer is removed.
			Assert.Contains("market://details?id=com.ixnevo.towerstones", EngineHost.OpenedURLs);
			Assert.Null(GameObject.Find("reviewImage"));
			Harness.AssertNoException();
		}
	}

	/// <summary>
	/// 7 + 3 = 10 games, not reviewed: offered. 6 + 3 = 9: not offered. 20 + 20 = 40, but flags 3
	/// has the reviewed bit 2: not offered.
	/// </summary>
	[Theory]
	[InlineData(7u, 3u, (ushort)1, true)]
	[InlineData(6u, 3u, (ushort)1, false)]
	[InlineData(20u, 20u, (ushort)3, false)]
	public void TheReviewOfferShowsOnlyToAPlayerOfTenGamesWhoHasNotReviewed(uint wins, uint fails, ushort flags, bool offered)
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h, wins, fails, flags);
			RoomWithStakes();

			Assert.Equal(offered, GameObject.Find("reviewImage") != null);
			// The stake buttons sit lower, at -429 instead of -131, when the offer is there.
			Assert.Equal(offered ? -429f : -131f, StakeButtons()[0].transform.localPosition.y);
			Harness.AssertNoException();
		}
	}

	// ---- a player opponent: the RPCs its client sends, as they arrive here ----

	static void Rpc(string method, params object[] args)
	{
		// Sent to all on the loadLevelSync view, so the room's RPC methods run on this client.
		GameObject.Find("loadLevelSync").GetComponent<PhotonView>().RPC(method, PhotonTargets.All, args);
	}

	static bool Loaded(networkRoom net)
	{
		return net.player2Params.loadingPicture == EPictureLoadingState.LOADED_STATE;
	}

	[Fact]
	public void APlayerWhoJoinsTheRoomGivesItsValuesAndAvatarAndTheGameStarts()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			RoomWithStakes();
			networkRoom net = Network();
			EngineHost.Click(StakeButtons()[0]);
			// Waits until the room is created and waiting for someone to join.
			Assert.True(Harness.RunUntil(() => State(net) == "WAIT_FOR_CONNECT_TO_ROOM"));

			// A player joining, told as Photon tells it, with a null player.
			EngineHost.Broadcast("OnPhotonPlayerConnected", new object[] { null });
			EngineHost.Frame();
			Assert.Equal("WAIT_FOR_CLIENT_QUESTION", State(net));
			Assert.False(Shown("randomBackButton"));
			string avatar = "http://" + Harness.Host + ":" + h.Server.HttpPort + "/avatar/vk77.png";
			Rpc("SetChallengeValues", 1, "77", "Ivan", avatar, 77, 5, 3, 12, 9, 1, 1, 2, 700);
			Assert.Equal("Ivan", net.player2NameText.text);
			Assert.Equal("Wins: 5", net.player2WinCountText.text);
			Assert.Equal("Defeats: 3", net.player2FailCountText.text);
			Assert.Equal("Tower: 9", net.player2TowerText.text);
			Assert.True(Child(GameObject.Find("player2Avatar"), "goldCrownImage1").activeSelf);	// first in cups
			Assert.True(Child(GameObject.Find("player2Avatar"), "silverCrownImage2").activeSelf);	// second in towers
			Assert.True(Harness.RunUntil(() => Loaded(net), 5f));
			// The avatar is fetched from the test server; its texture is 8 pixels wide.
			Assert.Equal(8, GameObject.Find("player2Avatar").GetComponent<Image>().sprite.texture.width);

			// The joiner's question moves the room to waiting for the picture, and
			// OponentPhotoWasLevel then moves it to showing the avatars before the start.
			Rpc("ClientAreYouHere", 1234);
			Assert.Equal("WAIT_FOR_LOAD_PICTURE", State(net));
			Rpc("OponentPhotoWasLevel");
			EngineHost.Frame();
			Assert.Equal("SHOW_AVATAR_BEFORE_START", State(net));
			Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "online", 3f));	// its LoadLevel, to all
			Assert.False(client.user.flgPlayWithBot);
			// This side created the room, so its type is 1.
			Assert.Equal(1, Get<int>(net, "type"));
			Assert.Equal(77u, net.player2Params.userID);
			Harness.AssertNoException();
		}
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]	// an answer that does not echo the question: something went wrong
	public void JoiningAPlayersRoomAsksWhetherItIsThereAndWaitsForItsLoadLevel(bool echoed)
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			RoomWithStakes();
			networkRoom net = Network();

			// the stand-in's random join always fails (and creates a room), so the join is told here
			// as Photon tells it
			EngineHost.Broadcast("OnJoinedRoom");
			EngineHost.Frame();
			// Joining sets type 2 and waits for the creator's answer.
			Assert.Equal(2, Get<int>(net, "type"));
			Assert.Equal("WAIT_FOR_SERVER_ANSWER", State(net));
			// Empty name, so the user id 77 is shown.
			Rpc("SetChallengeValues", 0, "", "", "", 77, 5, 3, 12, 9, 1, -1, -1, 700);
			Assert.Equal("77", net.player2NameText.text);
			// The answer must carry the private clientRandVal unchanged; one more is a mismatch
			// and leads to the ERROR state.
			Rpc("ServerToClientIamHere", Get<int>(net, "clientRandVal") + (echoed ? 0 : 1));
			EngineHost.Frame();
			if (echoed) {
				Assert.Equal("WAIT_START_GAME", State(net));
				// LoadLevel from the creator loads the level at once, with no frame between.
				Rpc("LoadLevel", "online");
				Assert.Equal("online", Application.loadedLevelName);
			} else {
				Assert.Equal("ERROR", State(net));
				Assert.True(Shown("randomBackButton"));
			}
			Harness.AssertNoException();
		}
	}
}
