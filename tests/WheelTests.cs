using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The wheel of fortune, the bonus countdown and the coin counter: their jobs through the
/// main-menu scene against the server stand-in, and the rules they rest on (the slice under the arrow,
/// one spin per press, the counter that never shows more than the player has, the saved spin start).
/// </summary>
public class WheelTests
{
	static ClientWork Client {
		get { return GameObject.Find("scripts").GetComponent<ClientWork>(); }
	}

	static Text TextOf(string name)
	{
		return GameObject.Find(name).GetComponent<Text>();
	}

	static bool Shown(string name)
	{
		return GameObject.Find(name).GetComponent<Image>().enabled;
	}

	/// <summary>The spin journal ClientWork keeps in the saved settings: ticks_type_value_creditsAfter_...</summary>
	static string[] Journal()
	{
		return EncryptedPlayerPrefs.HasKey("Type") ? EncryptedPlayerPrefs.GetString("Type").Split('_') : null;
	}

	/// <summary>Signs in as a guest from the menu's sign-in choice; true once the client is ready.</summary>
	static bool SignInAsGuest(GameObject menu)
	{
		if (!Harness.RunUntil(() => Shown("guestButton")))
			return false;
		EngineHost.SendMessage(menu, "StartGuestMode");
		return Harness.RunUntil(() => Client.IsReadyToWorkWithServer() && (Shown("singleModeButton") || TextOf("PushToRotatateWheelText").enabled));
	}

	/// <summary>The game ends (its connection closes) and starts again with the same saved settings.</summary>
	static GameObject Restart(Harness h)
	{
		Client.TestDisconnect();
		EngineHost.Reset();
		Packet.programFirstStart = true;
		return h.MainMenu();
	}

	/// <summary>A guest known to the server whose next spin is that many seconds away; the game restarts
	/// after that guest's first sign-in.</summary>
	static GameObject KnownGuest(Harness h, int secondsToSpin, out ServerUser user)
	{
		Assert.True(Harness.Connect(h.AddClient()));
		user = h.Server.FindUser(Client.user.userID);
		user.WheelReadyAt = DateTime.UtcNow.AddSeconds(secondsToSpin);
		return Restart(h);
	}


	[Fact]
	public void NewPlayerSpinsTheWheelAndGetsThePrize()
	{
		using (var h = new Harness()) {
			Assert.True(SignInAsGuest(h.MainMenu()));
			Assert.True(TextOf("PushToRotatateWheelText").enabled);
			for (int i = 0; i < 16; i++)
				Assert.Equal(Server.WheelPrizes[i].ToString(), TextOf("wheelText" + i).text);
			ServerUser server = h.Server.FindUser(Client.user.userID);
			uint before = Client.user.CoinsNum;
			Assert.Equal(before.ToString(), TextOf("wheelCoinsText").text);

			// No physics: the wheel stays on the slice border plus 11 degrees that PrepareAfterShow gave it,
			// and the arrow's slice is that border's, 12 slices on.
			GameObject wheel = GameObject.Find("Wheel");
			int border = (int)Math.Round((wheel.transform.eulerAngles.z - 11f) / 22.5f);
			uint prize = Server.WheelPrizes[(border + 12) % 16];

			EngineHost.SendMessage(wheel, "StartRotateWheel");
			uint least = Server.WheelPrizes.Min();
			Assert.Equal(new[] { "255", least.ToString(), (before + least).ToString() }, Journal()[1..4]);	// the smallest prize is saved as the spin starts
			Assert.Equal(prize.ToString(), TextOf("WheelWinText").text);
			Assert.True(Harness.RunUntil(() => Shown("singleModeButton"), 60f));

			Assert.Equal(before + prize, server.Coins);
			Assert.Equal(before + prize, Client.user.CoinsNum);
			Assert.Equal((before + prize).ToString(), TextOf("wheelCoinsText").text);
			Assert.True(server.SpinSecondsLeft > 0);
			Assert.Null(Journal());
			Assert.False(TextOf("PushToRotatateWheelText").enabled);
			Assert.True(Shown("versusModeButton"));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void BonusCountdownRunsToGetBonusAndOnlyThenOpensTheWheel()
	{
		using (var h = new Harness()) {
			GameObject menu = KnownGuest(h, 3725, out ServerUser _);
			Assert.True(SignInAsGuest(menu));
			Assert.True(Harness.RunUntil(() => TextOf("prizeTimeText").enabled));
			EngineHost.Frame();
			Assert.Matches("^01:02:0[45]$", TextOf("prizeTimeText").text);
			Assert.False(GameObject.Find("prizePanel").GetComponent<Button>().enabled);
			EngineHost.SendMessage(menu, "ShowWheel");
			EngineHost.Frame();
			Assert.False(TextOf("PushToRotatateWheelText").enabled);

			EngineHost.Frame(3720f);	// an hour on the menu, in one frame
			Assert.Matches("^00:00:0[45]$", TextOf("prizeTimeText").text);
			EngineHost.Run(5f);
			Assert.Equal("Get bonus!", TextOf("prizeTimeText").text);
			Assert.True(GameObject.Find("prizePanel").GetComponent<Button>().enabled);
			EngineHost.SendMessage(menu, "ShowWheel");
			EngineHost.Frame();
			Assert.True(TextOf("PushToRotatateWheelText").enabled);
			Assert.False(Shown("singleModeButton"));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void CoinCounterClimbsToTheNewTotalInGrowingSteps()
	{
		using (var h = new Harness()) {
			Assert.True(SignInAsGuest(KnownGuest(h, 3600, out ServerUser server)));
			Text counter = TextOf("coinsCountText");
			GameObject sfx = GameObject.Find("sfx");
			FieldInfo lastOneShot = typeof(AudioSource).GetField("lastOneShot", BindingFlags.Instance | BindingFlags.NonPublic);
			EngineHost.Frame();
			Assert.Equal("1000", counter.text);

			// The review reward as roomScript gives it: the server adds it, the counter shows it coming in.
			Client.SendReview(500);
			coinsCountRefresher.PlusAddValue(500);
			var shown = new List<uint> { 1000 };
			Assert.True(Harness.RunUntil(() => {
				uint now = uint.Parse(counter.text);
				Assert.True(now <= Client.user.CoinsNum);
				if (now != shown[shown.Count - 1]) {
					Assert.Same(sfx.GetComponent<sounds>().coinGift[0], lastOneShot.GetValue(sfx.GetComponent<AudioSource>()));
					shown.Add(now);
				}
				lastOneShot.SetValue(sfx.GetComponent<AudioSource>(), null);
				return now == 1500;
			}, 20f));

			Assert.Equal(new uint[] { 1000, 1002, 1005, 1009, 1015, 1024, 1037, 1056, 1084, 1126, 1189, 1283, 1424, 1500 }, shown.ToArray());
			Assert.Equal(1500u, server.Coins);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void SpinSavedAtItsStartIsSentOnTheFirstConnectionAfterARestart()
	{
		using (var h = new Harness()) {
			Assert.True(SignInAsGuest(h.MainMenu()));
			ServerUser server = h.Server.FindUser(Client.user.userID);
			EngineHost.SendMessage(GameObject.Find("Wheel"), "StartRotateWheel");
			EngineHost.Frame();

			Assert.True(SignInAsGuest(Restart(h)));
			Assert.True(Harness.RunUntil(() => Shown("singleModeButton")));
			Assert.Equal(1000u + Server.WheelPrizes.Min(), server.Coins);
			Assert.Equal(1000u + Server.WheelPrizes.Min(), Client.user.CoinsNum);
			Assert.True(server.SpinSecondsLeft > 0);
			Assert.Null(Journal());
			Assert.False(TextOf("PushToRotatateWheelText").enabled);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void SpinSavedAtItsStartIsNotSentOnAReconnectionOfTheSameRun()
	{
		using (var h = new Harness()) {
			Assert.True(SignInAsGuest(h.MainMenu()));
			ServerUser server = h.Server.FindUser(Client.user.userID);
			GameObject wheel = GameObject.Find("Wheel");
			int border = (int)Math.Round((wheel.transform.eulerAngles.z - 11f) / 22.5f);
			uint prize = Server.WheelPrizes[(border + 12) % 16];
			EngineHost.SendMessage(wheel, "StartRotateWheel");

			// The connection drops during the spin; back in the game, the client finds it gone and connects again.
			Client.TestDisconnect();
			EngineHost.ApplicationFocus(true);
			Assert.True(Harness.RunUntil(() => h.Server.ConnectionsAccepted == 2 && Client.IsReadyToWorkWithServer()));
			Assert.Equal(1000u, server.Coins);
			Assert.Equal("255", Journal()[1]);

			Assert.True(Harness.RunUntil(() => Shown("singleModeButton"), 60f));
			Assert.Equal(1000u + prize, server.Coins);
			Assert.Equal(1000u + prize, Client.user.CoinsNum);
			Harness.AssertNoException();
		}
	}

	/// <summary>GetCurrDivID: the slice is the wheel's angle over 22.5 degrees, 12 slices on; within 2.5 degrees
	/// past a border the previous slice wins unless the arrow leans back into its last 2.5 degrees.</summary>
	[Theory]
	[InlineData(100f, 0f, 0)]		// slice 4, 10 degrees past its border
	[InlineData(93f, 0f, 0)]		// 3 degrees past the border: still slice 4
	[InlineData(92f, 0f, 15)]		// 2 degrees past the border: slice 3
	[InlineData(92f, 358f, 0)]		// the same, with the arrow leaning back: slice 4
	[InlineData(1f, 0f, 11)]		// past the first border: the previous slice wraps to 15
	public void SliceUnderTheArrow(float wheelAngle, float arrowAngle, int slice)
	{
		using (var h = new Harness()) {
			h.MainMenu();
			EngineHost.Frame();
			GameObject.Find("Wheel").transform.rotation = Quaternion.Euler(0, 0, wheelAngle);
			GameObject.Find("Arrow").transform.rotation = Quaternion.Euler(0, 0, arrowAngle);

			EngineHost.SendMessage(GameObject.Find("Wheel"), "StartRotateWheel");
			Assert.Equal(wheelOfFortune.sWheelValues[slice].ToString(), TextOf("WheelWinText").text);
		}
	}

	[Fact]
	public void SecondPressWhileSpinningIsIgnored()
	{
		using (var h = new Harness()) {
			h.MainMenu();
			EngineHost.Frame();
			GameObject wheel = GameObject.Find("Wheel");
			Animator win = GameObject.Find("WheelWinText").GetComponent<Animator>();
			EngineHost.SendMessage(wheel, "StartRotateWheel");
			string[] journal = Journal();
			EngineHost.Run(15f);

			EngineHost.SendMessage(wheel, "StartRotateWheel");
			Assert.Equal(journal, Journal());
			Assert.True(Harness.RunUntil(() => win.enabled, 10.5f));	// the first press's 20 to 25 seconds
		}
	}

	[Fact]
	public void CounterNeverShowsMoreThanThePlayerHas()
	{
		using (var h = new Harness()) {
			Assert.True(SignInAsGuest(KnownGuest(h, 3600, out ServerUser _)));
			coinsCountRefresher.PlusAddValue(5000);
			EngineHost.Frame();
			Assert.Equal("1000", TextOf("coinsCountText").text);
		}
	}
}
