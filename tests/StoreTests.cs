using System;
using System.Security.Cryptography;
using System.Text;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The coin store through the main-menu scene against the server stand-in: opening and
/// closing it, buying coins (unpaid, as the Unibill stand-in answers; paid, by the test's own call),
/// a purchase kept while the server is away; and the rules they rest on (unknown products, the
/// purchase signature). The server stand-in refuses every purchase: it holds no purchase key.
/// </summary>
public class StoreTests
{
	const string Coins5000 = "com.ixnevo.towerstones.coins_5000_0.99";
	const string Coins12000 = "com.ixnevo.towerstones.coins_12000_1.99";

	// The main menu signed in as a guest, the new player's wheel put away: the game modes show.
	static ClientWork SignedIn(Harness h)
	{
		GameObject menu = h.MainMenu();
		Assert.True(Harness.RunUntil(() => GameObject.Find("enterChoosePanel").GetComponent<Image>().enabled));
		EngineHost.SendMessage(menu, "StartGuestMode");
		Assert.True(Harness.RunUntil(() => !GameObject.Find("Wheel").GetComponent<Rigidbody2D>().isKinematic));
		EngineHost.SendMessage(menu, "HideWheelOfFortune");
		Assert.True(GameObject.Find("singleOnlinePanel").GetComponent<Image>().enabled);
		return GameObject.Find("scripts").GetComponent<ClientWork>();
	}

	static bool Shown(string name)
	{
		return GameObject.Find(name).GetComponent<Canvas>().enabled;
	}

	static AudioClip LastSound()
	{
		return EngineHost.LastOneShot(GameObject.Find("sfx").GetComponent<AudioSource>());
	}


	[Fact]
	public void StoreOpensAndClosesByEscapeAndBackButton()
	{
		using (var h = new Harness()) {
			SignedIn(h);
			GameObject menu = GameObject.Find("mainMenuScript");
			Image modes = GameObject.Find("singleOnlinePanel").GetComponent<Image>();

			EngineHost.SendMessage(menu, "showShop");
			Assert.True(Shown("canvasStore"));
			Assert.False(modes.enabled);

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.False(Shown("canvasStore"));
			Assert.True(modes.enabled);
			Assert.False(Shown(MainMenuScene.DialogBoxName));	// Escape closed the store, it did not offer to quit

			EngineHost.SendMessage(menu, "showShop");
			Assert.True(Shown("canvasStore"));
			EngineHost.Click(GameObject.Find("storeBackButton"));
			Assert.False(Shown("canvasStore"));
			Assert.True(modes.enabled);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void PaidPurchaseAddsSignedCoinsAndReachesTheServerWhichRefusesIt()
	{
		using (var h = new Harness()) {
			ClientWork client = SignedIn(h);
			uint before = client.user.CoinsNum;
			long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

			Unibiller.CompletePaidPurchase(Coins5000, "receipt-1");
			Assert.True(client.HaveToSendPurchase());
			Assert.Equal("5000", EncryptedPlayerPrefs.GetString("Param").Split('_')[1]);
			Assert.Same(GameObject.Find("sfx").GetComponent<sounds>().cashbox, LastSound());
			// (The coins added and the counter climbing show in the next test: here the server's
			// refusal may set its count at once, from the network thread.)

			Assert.True(Harness.RunUntil(() => !client.HaveToSendPurchase()));
			Purchase sent = Assert.Single(h.Server.Purchases);
			Assert.Equal(client.user.userID, sent.UserID);
			Assert.Equal(5000u, sent.Coins);
			Assert.InRange(sent.PurchaseTime, start, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
			byte[] sha = SHA256.HashData(Encoding.UTF8.GetBytes("receipt-1"));
			Assert.Equal(sha, sent.ReceiptSHA256);
			// The code's own key; the server stand-in holds none and so refuses.
			byte[] signed = Concat(sha, Encoding.UTF8.GetBytes(Coins5000), Encoding.UTF8.GetBytes(client.user.userID.ToString()), Encoding.UTF8.GetBytes("PURCHASE_KEY_PLACEHOLDER"));
			Assert.Equal(Packet.calcMemCRC32(signed, signed.Length, uint.MaxValue), sent.CRC32);
			Assert.Equal(5, client.lastServerError);	// purchase refused
			Assert.Equal(before, client.user.CoinsNum);	// the server's count
			Assert.True(client.IsReadyToWorkWithServer());
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void PurchaseSavedWhileTheServerIsAwayIsSentWhenReadyAndTheStoreStaysClosedUntilThen()
	{
		using (var h = new Harness()) {
			ClientWork client = SignedIn(h);
			GameObject menu = GameObject.Find("mainMenuScript");
			uint before = client.user.CoinsNum;

			h.Server.Stop();
			EngineHost.ApplicationFocus(false);	// the menu drops the connection and connects again
			Assert.True(Harness.RunUntil(() => !client.IsConnectedToServer()));
			Unibiller.CompletePaidPurchase(Coins5000, "receipt-1");
			Assert.Equal(before + 5000, client.user.CoinsNum);
			Text counter = GameObject.Find("coinsCountText").GetComponent<Text>();
			EngineHost.Run(1f);
			uint shown = uint.Parse(counter.text);
			EngineHost.Run(1f);
			Assert.InRange(shown, before + 1, before + 4999);
			Assert.InRange(uint.Parse(counter.text), shown + 1, before + 4999);	// the counter climbs

			EngineHost.SendMessage(menu, "showShop");
			Assert.False(Shown("canvasStore"));
			Assert.True(client.HaveToSendPurchase());

			h.Server.Start();
			Assert.True(Harness.RunUntil(() => !client.HaveToSendPurchase(), 60f));
			Purchase sent = Assert.Single(h.Server.Purchases);
			Assert.Equal(client.user.userID, sent.UserID);
			Assert.Equal(5000u, sent.Coins);
			Assert.Equal(before, client.user.CoinsNum);
			EngineHost.SendMessage(menu, "showShop");
			Assert.True(Shown("canvasStore"));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void UnpaidPurchaseLeavesTheCoinsAndSendsNothing()
	{
		using (var h = new Harness()) {
			ClientWork client = SignedIn(h);
			uint before = client.user.CoinsNum;
			EngineHost.SendMessage(GameObject.Find("mainMenuScript"), "showShop");

			EngineHost.SendMessage(GameObject.Find("tools"), "initPurchase", Coins5000);
			EngineHost.Run(1f);
			Assert.Equal(before, client.user.CoinsNum);
			Assert.Equal(before.ToString(), GameObject.Find("coinsCountText").GetComponent<Text>().text);
			Assert.False(client.HaveToSendPurchase());
			Assert.Empty(h.Server.Purchases);
			Assert.True(Shown("canvasStore"));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void UnknownProductAddsNoCoinsAndSendsNothing()
	{
		using (var h = new Harness()) {
			ClientWork client = SignedIn(h);
			uint before = client.user.CoinsNum;

			Unibiller.CompletePaidPurchase("com.ixnevo.towerstones.coins_1000000_0.01", "receipt-1");
			EngineHost.Run(1f);
			Assert.Equal(before, client.user.CoinsNum);
			Assert.False(client.HaveToSendPurchase());
			Assert.Empty(h.Server.Purchases);
			Assert.Null(LastSound());
			Harness.AssertNoException();
		}
	}

	[Theory]
	[InlineData("receipt-2", Coins5000, 1u)]
	[InlineData("receipt-1", Coins12000, 1u)]
	[InlineData("receipt-1", Coins5000, 2u)]
	public void SignatureDiffersWithTheReceiptTheProductOrTheUser(string receipt, string product, uint userID)
	{
		using (var h = new Harness()) {
			ClientWork client = h.AddClient();
			client.user.userID = 1;
			uint signature = SavedSignature(client, "receipt-1", Coins5000);
			client.user.userID = userID;
			Assert.NotEqual(signature, SavedSignature(client, receipt, product));
		}
	}

	// The signature in the saved purchase ("Param": ticks_coins_time_crc_sha_user).
	static uint SavedSignature(ClientWork client, string receipt, string product)
	{
		client.SendPurchase(5000, 0, product, receipt);
		return uint.Parse(EncryptedPlayerPrefs.GetString("Param").Split('_')[3]);
	}

	static byte[] Concat(params byte[][] parts)
	{
		byte[] all = new byte[0];
		foreach (byte[] part in parts) {
			int at = all.Length;
			Array.Resize(ref all, at + part.Length);
			part.CopyTo(all, at);
		}
		return all;
	}
}
