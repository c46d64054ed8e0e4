using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static OnlineScene;

/// <summary>The online match: against the server's bot, the result, the chat, a human opponent's RPCs, the tutorial.</summary>
public class OnlineModeTests
{
	// The bot's move: the server's answers it gets on the way (answer types), its stone in hand
	// (the emulated mouse), the trial drops of its test towers when the tower has two stones.
	static GameObject BotTakesAStone(ClientWork client, List<byte> answers, List<TestTower> trials)
	{
		Packet.GetBotMoveAnswer last = null;
		bool tried = false;
		Assert.True(Harness.RunUntil(() => {
			if (client.lastServerBotAnswer != last) {
				last = client.lastServerBotAnswer;
				answers.Add(last.header.answerType);
			}
			if (!tried)
				tried = TrialDrop(trials);
			GameObject raw = Raw();
			return raw != null && raw.GetComponent<stoneTransform>().flgMouseEmulate;
		}, ThinkTime));
		return Raw();
	}

	// Lands the test stones of the towers that are moving one (the engine's collision, then rest).
	static bool TrialDrop(List<TestTower> trials)
	{
		var moving = EngineHost.Objects.Select(o => o.GetComponent<TestTower>()).Where(t => t != null && Get<object>(t, "state").ToString() == "MOVE").ToList();
		foreach (TestTower tower in moving) {
			GameObject platform = Get<GameObject>(tower, "test_platform");
			EngineHost.SendMessage(Get<GameObject>(tower, "testStoneToPlace"), "OnCollisionEnter2D", EngineHost.Collision(platform));
			foreach (Transform copy in platform.transform)
				copy.GetComponent<Rigidbody2D>().Sleep();
			trials.Add(tower);
		}
		return moving.Count > 0;
	}

	[Fact]
	public void TheMatchAgainstTheBotTakesTheFeeAndPassesTheTurnsBetweenThePlayerAndTheServersBot()
	{
		using (var h = new Harness()) {
			ClientWork client = SignIn(h);
			onlineMode game = Online(h, client, bot: true);

			WaitForTurn(game);
			Assert.Equal(900u, ServerCoins(h, client));
			var answers = new List<byte>();
			var trials = new List<TestTower>();
			for (int move = 0; move < 4; move++) {
				bool player = PlayersTurn(game);
				GameObject stone = player ? PlayerTakesAStone() : BotTakesAStone(client, answers, trials);
				Assert.StartsWith("stone", stone.name);
				Land(stone, Top());
				TurnPasses(game, player);
				Assert.Equal(move + 1, Placed().Length);
			}
			Assert.Equal(new byte[] { 1, 2, 3, 9 }, answers.Distinct().Where(a => a != 0).Take(4));
			Assert.NotEmpty(trials);
			// the placed stones have put their rotate handles away; the prefabs keep theirs
			Assert.All(Placed(), s => Assert.False(s.transform.GetChild(0).gameObject.activeSelf));
			Assert.All(game.stones, s => Assert.True(s.transform.GetChild(0).gameObject.activeSelf));
			AssertNoException();
		}
	}
}
