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
			RoomWithStakes(h, client);

			var buttons = StakeButtons();
			for (int i = 0; i < buttons.Count; i++) {
				GameServer.Bet bet = GameServer.Server.Bets[i];
				Assert.Equal("Fee: " + bet.Fee, Child(buttons[i], "betFee").GetComponent<Text>().text);
				Assert.Equal(bet.Prize.ToString(), Child(buttons[i], "betPrize").GetComponent<Text>().text);
				Assert.Equal(bet.WinCups.ToString(), Child(buttons[i], "winCups").GetComponent<Text>().text);
				Assert.Equal("Fail: -" + bet.LoseCups, Child(buttons[i], "loseCups").GetComponent<Text>().text);
			}
			Assert.Equal(client.user.name, GameObject.Find("player1NameText").GetComponent<Text>().text);
			Assert.False(Shown("gameOverFogFromHighToLow"));

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.Equal("mainMenu", Application.loadedLevelName);
			Assert.Null(Find("unityNetwork"));
			AssertNoException();
		}
	}

	[Fact]
	public void AStakeSearchesThenPlaysTheServersBotInTheOnlineScene()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			RoomWithStakes(h, client);
			networkRoom net = Network();

			EngineHost.Click(StakeButtons()[1]);
			float searchStart = Time.realtimeSinceStartup;
			Assert.True(Shown("challengeBackImage"));
			Assert.True(Harness.RunUntil(() => PhotonNetwork.room != null && Shown("playersOnlineText")));
			Assert.Equal("Players Online: 1", GameObject.Find("playersOnlineText").GetComponent<Text>().text);
			Assert.True(Harness.RunUntil(() => Application.loadedLevelName == "online", 30f));

			Assert.True(Time.realtimeSinceStartup - searchStart > 7f + 2f);
			Assert.True(client.user.flgPlayWithBot);
			Assert.False(PhotonNetwork.connected);
			Assert.Same(net, Network());
			Assert.Equal(100u, Get<Packet.GetBetsAnswerBetDcr>(net, "betDcr").betSum);
			Assert.Equal(900001u, net.player2Params.userID);
			Assert.Equal(31u, net.player2Params.Wins);
			Assert.Equal("900001", net.player2NameText.text);
			AssertNoException();
		}
	}

	[Fact]
	public void WithCoinsShortOfTheFeeTheServerRefusesTheBotAndTheSearchSaysSomethingWentWrong()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			RoomWithStakes(h, client);
			h.Server.FindUser(client.user.userID).Coins = 20;	// spent elsewhere since the sign-in

			EngineHost.Click(StakeButtons()[0]);

			Assert.True(Harness.RunUntil(() => Shown("somethingWrongTryAgainText"), 30f));
			Assert.True(Shown("randomBackButton"));
			Assert.NotEqual(0, client.user.botAnswer.serverError);
			EngineHost.Run(10f);
			Assert.Equal("room", Application.loadedLevelName);
			Assert.Null(PhotonNetwork.room);

			EngineHost.PressKey(KeyCode.Escape);	// back from the search to the stakes
			EngineHost.Frame();
			Assert.False(Shown("challengeBackImage"));
			Assert.True(Shown("bidsBackground"));
			Assert.Equal("room", Application.loadedLevelName);
			AssertNoException();
		}
	}

	[Fact]
	public void WithCoinsShortOfTheFeeTheLobbyOffersTheStoreInsteadOfSearching()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			RoomWithStakes(h, client);

			EngineHost.Click(StakeButtons()[4]);	// 5000 coins
			EngineHost.Run(1f);

			Assert.True(Shown("noMoneyBackgroundImage"));
			Assert.False(Shown("challengeBackImage"));
			Assert.False(PhotonNetwork.connected);
			AssertNoException();
		}
	}

	[Fact]
	public void TheReviewRewardAddsTheCoinsAndSetsTheReviewedFlag()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h, wins: 7, fails: 3);
			roomScript room = RoomWithStakes(h, client);
			Assert.NotNull(GameObject.Find("reviewImage"));

			room.reviewImageClick();
			Assert.True(Shown("backImage"));
			Assert.False(Shown("faceImage"));
			room.reviewClick();

			Assert.True(Harness.RunUntil(() => ServerCoins(h, client) == 1500));
			Assert.Equal(2, h.Server.FindUser(client.user.userID).Flags & 2);
			Assert.True(client.user.userReviewed);
			Assert.Contains("market://details?id=com.ixnevo.towerstones", EngineHost.OpenedURLs);
			Assert.Null(GameObject.Find("reviewImage"));
			AssertNoException();
		}
	}

	[Theory]
	[InlineData(7u, 3u, (ushort)1, true)]
	[InlineData(6u, 3u, (ushort)1, false)]
	[InlineData(20u, 20u, (ushort)3, false)]
	public void TheReviewOfferShowsOnlyToAPlayerOfTenGamesWhoHasNotReviewed(uint wins, uint fails, ushort flags, bool offered)
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h, wins, fails, flags);
			RoomWithStakes(h, client);

			Assert.Equal(offered, GameObject.Find("reviewImage") != null);
			Assert.Equal(offered ? -429f : -131f, StakeButtons()[0].transform.localPosition.y);
			AssertNoException();
		}
	}
}
