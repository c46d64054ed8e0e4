/*
 * Builds the rating table on a test server, signs in through VK and opens profiles either from a
 * table row or by message to the menu. Another player's profile is checked field by field, along
 * with the network icon, the crowns and the avatar. The avatar is downloaded once, kept in
 * Packet's cache and shown from the cache on reopening. The own profile's tick toggles bit 1 of
 * the player's flags locally. The change reaches the server only when the panel closes, and only
 * if it differs from the starting value. Tapping the avatar opens a page only while that bit is
 * set.
 */
using System.Collections.Generic;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Player profiles: another player's from a row of the rating table, with
/// the avatar from VK or the Google look-up kept in Packet's cache; the player's own, with the "show page to
/// other users" flag sent to the server and the link to the player's page.</summary>
public class UserProfileTests
{

	/// <summary>
	/// GameObject.Find skips inactive objects, so a missing or inactive object throws here instead
	/// of returning false.
	/// </summary>
	static bool ImageShown(string name)
	{
		return GameObject.Find(name).GetComponent<Image>().enabled;
	}

	/// <summary>
	/// Searched from the canvas rather than with GameObject.Find, because the tick is later checked
	/// while inactive, where a global Find would return null.
	/// </summary>
	static GameObject Tick()
	{
		return utils.FindChildByName(GameObject.Find("canvasUserProfile"), "checkShowSocialURL");
	}

	static Texture Picture()
	{
		return GameObject.Find("userProfileImage").GetComponent<Image>().sprite.texture;
	}

	[Theory]
	[InlineData("1", false)]	// place 2, a VK player
	[InlineData("2", true)]		// place 3, a Google player
	public void TappingARowShowsThatPlayersProfileAndAvatarLoadedOnce(string row, bool google)
	{
		using (var h = new Harness()) {
			// The tests assume the list order equals the table rows, so row "1" shows players[1].
			List<ServerUser> players = RatingTableTests.AddPlayers(h);
			RatingTableTests.AddMe(h, 88, 13);
			GameObject menu;
			RatingTableTests.SignIn(h, "StartVKMode", out menu);
			RatingTableTests.OpenTable(menu);
			ServerUser player = players[int.Parse(row)];
			string place = player.UserID.ToString();	// players 1 and 2 stand there in both orders

			EngineHost.Click(RatingTableTests.Row(row));
			Assert.True(RatingTableTests.Shown("canvasUserProfile"));
			Assert.Equal(new[] { player.Name, player.UserID.ToString(), player.Cups.ToString(), place, player.Wins.ToString(), player.Fails.ToString(), player.MaxTower.ToString(), place, "1000" },
				new[] { Harness.TextOf("userProfileName"), Harness.TextOf("userProfileId"), Harness.TextOf("userProfileCups"), Harness.TextOf("userProfileCupsPlace"), Harness.TextOf("userProfileWins"), Harness.TextOf("userProfileFails"),
					Harness.TextOf("userProfileMaxTower"), Harness.TextOf("userProfileMaxTowerPlace"), Harness.TextOf("userProfileCoins") });
			// Exactly one network icon is enabled, the one matching the player's network.
			Assert.Equal(new[] { !google, google }, new[] { ImageShown("vkUserIcon"), ImageShown("gplusUserIcon") });
			string crown = google ? "crownBronzeImage" : "crownSilverImage";
			// Both crown images for the place are enabled: silver for place 2, bronze for place 3.
			Assert.True(ImageShown(crown) && ImageShown(crown + "2"));
			Assert.Equal(new Vector3(200, 40, 0), GameObject.Find(crown + "2").transform.localPosition);	// the second crown below the first
			Assert.False(ImageShown("vkExitButton") || ImageShown("vkEnterButton"));	// no sign-in or sign-out on another's profile

			// the blank placeholder of the server stand-in is 8 by 8, the scene's picture 2 by 2
			Assert.True(Harness.RunUntil(() => Picture().width == 8));
			// This URL must equal the one the profile requested, since the cache is keyed by
			// social id and URL together.
			string url = google ? "http://" + Harness.Host + ":" + h.Server.HttpPort + "/avatar/" + player.SocialID + ".png?sz=128"
				: VKPlugin.PhotoURLPrefix + player.SocialID + ".png";
			// Finding the same texture in the cache and on screen shows the download went through
			// Packet's cache.
			Texture cached = Packet.GetTextureByUserIDAndURL(player.SocialID, url);
			Assert.NotNull(cached);
			Assert.Same(cached, Picture());

			EngineHost.Click(GameObject.Find("userBackButton"));
			Assert.False(RatingTableTests.Shown("canvasUserProfile"));
			Assert.True(RatingTableTests.Shown("canvasRatingTable"));
			// Opening the guest in between proves the earlier avatar is not left over on the
			// shared image.
			EngineHost.Click(RatingTableTests.Row("0"));	// a guest: the scene's picture
			Assert.Equal(2, Picture().width);

			// again: from the cache at once, before any frame
			EngineHost.Click(GameObject.Find("userBackButton"));
			// The cached texture is shown without pumping a frame, so the reopened profile reads
			// the cache and does not wait for a download.
			EngineHost.Click(RatingTableTests.Row(row));
			Assert.Same(cached, Picture());
			lock (EngineHost.Logs)
				Assert.DoesNotContain(EngineHost.Logs, l => l.Contains("Exception"));
		}
	}

	[Theory]
	[InlineData(1, "7301", 1, "http://vk.com/id7301")]
	[InlineData(1, "durov", 1, "http://vk.com/durov")]
	[InlineData(2, "7302", 1, "https://plus.google.com/u/0/7302")]
	[InlineData(1, "7303", 0, null)]	// the player hides the page
	[InlineData(0, "", 1, null)]			// a guest has none
	public void TappingTheAvatarOpensThePlayersPageIfShown(byte socialNetType, string socialID, ushort flags, string url)
	{
		using (var h = new Harness()) {
			// The only player added, so it stands in row 0.
			ServerUser player = h.Server.AddPlayer("Top", socialNetType, socialID, 500, 99, 40, 2);
			player.Flags = flags;
			RatingTableTests.AddMe(h, 88, 13);
			GameObject menu;
			RatingTableTests.SignIn(h, "StartVKMode", out menu);
			RatingTableTests.OpenTable(menu);

			EngineHost.Click(RatingTableTests.Row("0"));
			Assert.Equal(socialNetType == 0 ? "1" : "Top", Harness.TextOf("userProfileName"));	// a guest by id
			// A guest has no cups place and shows dashes; anyone else ranks first in the one-row
			// table.
			Assert.Equal(socialNetType == 0 ? "---" : "1", Harness.TextOf("userProfileCupsPlace"));
			EngineHost.Click(GameObject.Find("userProfileImage"));

			// A page opens only when a network is set and bit 1 of the flags is set; otherwise
			// nothing is recorded.
			Assert.Equal(url == null ? new string[0] : new[] { url }, EngineHost.OpenedURLs);
		}
	}

	[Fact]
	public void OwnProfileShowsThePlayersNumbersAndSendsTheShowPageFlag()
	{
		using (var h = new Harness()) {
			RatingTableTests.AddPlayers(h);
			ServerUser me = RatingTableTests.AddMe(h, 120, 13);	// place 1 by cups, 15 by tower
			GameObject menu;
			ClientWork client = RatingTableTests.SignIn(h, "StartVKMode", out menu);
			// Waits for the own avatar so it can be compared with the panel's picture below.
			Assert.True(Harness.RunUntil(() => client.user.socialNetPictureTexture != null));

			EngineHost.SendMessage(menu, "UpdateUserProfilePanel");
			Assert.True(RatingTableTests.Shown("canvasUserProfile"));
			Assert.Equal(new[] { "Ivan Petrov", me.UserID.ToString(), "120", "1", "7", "3", "13", "15", "1000" },
				new[] { Harness.TextOf("userProfileName"), Harness.TextOf("userProfileId"), Harness.TextOf("userProfileCups"), Harness.TextOf("userProfileCupsPlace"), Harness.TextOf("userProfileWins"), Harness.TextOf("userProfileFails"),
					Harness.TextOf("userProfileMaxTower"), Harness.TextOf("userProfileMaxTowerPlace"), Harness.TextOf("userProfileCoins") });
			Assert.True(ImageShown("crownGoldImage") && ImageShown("vkUserIcon") && ImageShown("vkExitButton"));
			Assert.False(ImageShown("crownBronzeImage2"));
			Assert.Same(client.user.socialNetPictureTexture, Picture());
			// Ticked because bit 1 of the player's flags is set at the start, as the last test
			// also shows.
			Assert.True(Tick().activeSelf);
			EngineHost.Click(GameObject.Find("userProfileImage"));
			Assert.Equal(new[] { "http://vk.com/id555" }, EngineHost.OpenedURLs);

			// Toggles the tick only locally; the new flag is sent after the panel closes, hence
			// the wait on the server's copy below.
			EngineHost.SendMessage(GameObject.Find("canvasUserProfile"), "ShowSocialURLClick");
			Assert.False(Tick().activeSelf);
			EngineHost.Click(GameObject.Find("userBackButton"));
			Assert.False(RatingTableTests.Shown("canvasUserProfile"));
			Assert.True(ImageShown("ratingButton"));
			Assert.True(Harness.RunUntil(() => (me.Flags & 1) == 0));

			// The reopened panel reads the cleared flag, and tapping the avatar adds nothing to
			// the single link opened earlier.
			EngineHost.SendMessage(menu, "UpdateUserProfilePanel");
			Assert.False(Tick().activeSelf);
			EngineHost.Click(GameObject.Find("userProfileImage"));
			Assert.Single(EngineHost.OpenedURLs);
			lock (EngineHost.Logs)
				Assert.DoesNotContain(EngineHost.Logs, l => l.Contains("Exception"));
		}
	}

	[Fact]
	public void ClosingTheOwnProfileUnchangedSendsNothing()
	{
		using (var h = new Harness()) {
			ServerUser me = RatingTableTests.AddMe(h, 88, 13);
			GameObject menu;
			ClientWork client = RatingTableTests.SignIn(h, "StartVKMode", out menu);
			Harness.RunUntil(client.IsReadyToWorkWithServer);
			// Counted after the client is ready, so any frame sent on closing would raise it.
			int frames = h.Server.FramesReceived;

			EngineHost.SendMessage(menu, "UpdateUserProfilePanel");
			// Two toggles restore the starting value, so closing should send nothing.
			EngineHost.SendMessage(GameObject.Find("canvasUserProfile"), "ShowSocialURLClick");
			EngineHost.SendMessage(GameObject.Find("canvasUserProfile"), "ShowSocialURLClick");
			EngineHost.PressKey(KeyCode.Escape);
			// One frame lets the Escape press close the panel and any send take place.
			EngineHost.Run(1);

			Assert.False(RatingTableTests.Shown("canvasUserProfile"));
			Assert.Equal(frames, h.Server.FramesReceived);
			Assert.Equal(1, me.Flags & 1);
		}
	}
}
