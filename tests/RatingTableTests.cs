using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rating table: the main menu asks the server for it, RatingTableScript
/// builds the rows, pages and switches the order; guests are asked to sign in from it.</summary>
public class RatingTableTests
{
	static int idBlock;

	/// <summary>Twenty players: player i has cups 100 - 5i, best tower 40 - 2i, i wins, i + 1 fails, so
	/// places i + 1 in both orders; guests, VK and Google players in turn, with social ids no other test uses
	/// (the avatar cache lives as long as the process).</summary>
	internal static List<ServerUser> AddPlayers(Harness h)
	{
		idBlock++;
		var players = new List<ServerUser>();
		for (int i = 0; i < 20; i++) {
			byte type = (byte)(i % 3);
			players.Add(h.Server.AddPlayer("P" + i, type, type == 0 ? "" : (idBlock * 10000 + i).ToString(), (uint)(100 - 5 * i), (ushort)(40 - 2 * i), (uint)i, (uint)(i + 1)));
		}
		return players;
	}

	/// <summary>The VK player "Ivan Petrov" (id 555) that the VK stand-in signs in, already known to the
	/// server with these numbers; the wheel is not due, so the menu opens on the game modes.</summary>
	internal static ServerUser AddMe(Harness h, uint cups, ushort maxTower)
	{
		ServerUser me = h.Server.AddPlayer("", 1, "555", cups, maxTower, 7, 3);
		me.WheelReadyAt = DateTime.UtcNow.AddHours(1);
		VKPlugin.SignInAccount = new VKPlugin.Account { Id = 555, FirstName = "Ivan", LastName = "Petrov" };
		return me;
	}

	/// <summary>Builds the main menu, waits for the sign-in choice, signs in by the menu's method
	/// (StartGuestMode, StartVKMode...) and waits for the wheel or the game modes.</summary>
	internal static ClientWork SignIn(Harness h, string method, out GameObject menu)
	{
		menu = h.MainMenu();
		Assert.True(Harness.RunUntil(() => GameObject.Find("guestButton").GetComponent<Image>().enabled));
		EngineHost.SendMessage(menu, method);
		Assert.True(Harness.RunUntil(InMenu));
		return GameObject.Find("scripts").GetComponent<ClientWork>();
	}

	static bool InMenu()
	{
		return GameObject.Find("Wheel").GetComponent<CircleCollider2D>().enabled || GameObject.Find("ratingButton").GetComponent<Image>().enabled;
	}

	internal static bool Shown(string canvas)
	{
		return GameObject.Find(canvas).GetComponent<Canvas>().enabled;
	}

	internal static void OpenTable(GameObject menu)
	{
		EngineHost.SendMessage(menu, "RatingButtonClick");
		Assert.True(Harness.RunUntil(() => Shown("canvasRatingTable")));
	}

	/// <summary>Waits for the answer to the table's request, and the frame in which the table takes it.</summary>
	static void Loaded(ClientWork client)
	{
		Assert.True(Harness.RunUntil(client.IsReadyToWorkWithServer));
		EngineHost.Frame();
	}

	/// <summary>The table's content from top to bottom: a row by its place (gold, silver, bronze for a
	/// crown; * when marked as the player's own), "top" and "up" for the buttons above, "down" for show
	/// more below, "me" and the place for the button that leads to the player's own place.</summary>
	static string Layout()
	{
		Transform content = GameObject.Find("Content").transform;
		var children = new List<GameObject>();
		for (int i = 0; i < content.childCount; i++) {
			if (content.GetChild(i).gameObject.activeSelf)
				children.Add(content.GetChild(i).gameObject);
		}
		return string.Join(" ", children.OrderByDescending(go => go.transform.localPosition.y).Select(go => {
			switch (go.name) {
			case "ToRatingTopButton": return "top";
			case "ShowMoreTopButton": return "up";
			case "ShowMoreDownButton": return "down";
			case "ToUserRatingButton": return "me" + Child(go, "place1");
			}
			string place = Child(go, "place1");
			for (int i = 0; place.Length == 0 && i < go.transform.childCount; i++) {
				string name = go.transform.GetChild(i).name;
				place = name.Contains("Gold") ? "gold" : name.Contains("Silver") ? "silver" : name.Contains("Bronze") ? "bronze" : "";
			}
			return place + (go.GetComponent<Button>().colors.normalColor.r < 0.1f ? "*" : "");
		}));
	}

	/// <summary>A row of the table, named by its index as the table names them.</summary>
	internal static GameObject Row(string index)
	{
		return utils.FindChildByName(GameObject.Find("Content"), index);
	}

	static string Child(GameObject row, string name)
	{
		return utils.FindChildByName(row, name).GetComponent<Text>().text;
	}


	[Fact]
	public void SignedInPlayerSeesTheTopNineByTowerThenByCupsAndEscapeClosesIt()
	{
		using (var h = new Harness()) {
			AddPlayers(h);
			AddMe(h, 88, 13);	// place 4 by cups, 15 by tower
			GameObject menu;
			ClientWork client = SignIn(h, "StartVKMode", out menu);

			OpenTable(menu);
			Assert.Equal(9, client.user.ratingTableList.Count);
			Assert.Equal("gold silver bronze 4 5 6 7 8 9 down me15", Layout());
			GameObject row = Row("3");
			Assert.Equal(new[] { "P3", "34", "4" }, new[] { Child(row, "name1"), Child(row, "value"), Child(row, "fails1") });
			Assert.False(utils.FindChildByName(row, "ImageCup").activeSelf);
			Assert.Equal(new[] { "Ivan Petrov", "13" }, new[] { Child(GameObject.Find("ToUserRatingButton"), "name1"), Child(GameObject.Find("ToUserRatingButton"), "value") });
			Assert.False(utils.FindChildByName(GameObject.Find("canvasRatingTable"), "ratingShadow").activeSelf);

			EngineHost.SendMessage(GameObject.Find("canvasRatingTable"), "SetCurrentTableType", 0);
			Loaded(client);
			Assert.Equal("gold silver bronze 4* 5 6 7 8 9 down", Layout());
			row = Row("3");
			Assert.Equal(new[] { "Ivan Petrov", "88" }, new[] { Child(row, "name1"), Child(row, "value") });
			Assert.True(utils.FindChildByName(row, "ImageCup").activeSelf);
			Assert.Equal("Cups", GameObject.Find("UpPanelHeight").GetComponent<Text>().text);

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.False(Shown("canvasRatingTable"));
			Assert.True(GameObject.Find("ratingButton").GetComponent<Image>().enabled);
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void ShowMoreButtonsPageToTheOwnPlaceUpDownAndBackToTheTop()
	{
		using (var h = new Harness()) {
			AddPlayers(h);
			AddMe(h, 88, 13);
			GameObject menu;
			ClientWork client = SignIn(h, "StartVKMode", out menu);
			OpenTable(menu);

			EngineHost.Click(GameObject.Find("ToUserRatingButton"));
			Loaded(client);
			Assert.Equal("top up 11 12 13 14 15* 16 17 18 down", Layout());
			Assert.Equal("Наверх", Child(GameObject.Find("ToRatingTopButton"), "message"));

			EngineHost.Click(GameObject.Find("ShowMoreTopButton"));
			Loaded(client);
			Assert.Equal("top up silver bronze 4 5 6 7 8 9 10 11 12 13 14 15* 16 17 18 down", Layout());
			Assert.Equal(9 * 81f, GameObject.Find("Content").transform.localPosition.y);	// the rows in view stay in view

			EngineHost.Click(GameObject.Find("ShowMoreDownButton"));
			Loaded(client);
			Assert.Equal("top up silver bronze 4 5 6 7 8 9 10 11 12 13 14 15* 16 17 18 19 20 21", Layout());

			EngineHost.Click(GameObject.Find("ToRatingTopButton"));
			Loaded(client);
			Assert.Equal("gold silver bronze 4 5 6 7 8 9 down me15", Layout());
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void APageThatFindsThePlayerAtANewPlaceMovesItsOwnRowThere()
	{
		using (var h = new Harness()) {
			AddPlayers(h);
			ServerUser me = AddMe(h, 88, 13);
			GameObject menu;
			ClientWork client = SignIn(h, "StartVKMode", out menu);
			OpenTable(menu);
			EngineHost.Click(GameObject.Find("ToUserRatingButton"));
			Loaded(client);

			me.MaxTower = 27;	// now eighth
			EngineHost.Click(GameObject.Find("ShowMoreTopButton"));
			Loaded(client);
			Assert.Equal("top up silver bronze 4 5 6 7 8* 9 10 11 12 13 14 16 17 18 down", Layout());
			Harness.AssertNoException();
		}
	}

	[Theory]
	[InlineData(31, "gold silver bronze 4 5 6* 7 8 9 down")]		// among the rows
	[InlineData(23, "gold silver bronze 4 5 6 7 8 9 10* down")]	// right below them: the own row is added from the player's numbers
	public void OwnRowIsMarkedWhereThePlayerStands(ushort maxTower, string layout)
	{
		using (var h = new Harness()) {
			AddPlayers(h);
			AddMe(h, 0, maxTower);
			GameObject menu;
			SignIn(h, "StartVKMode", out menu);
			OpenTable(menu);

			Assert.Equal(layout, Layout());
		}
	}

	[Fact]
	public void OnlyOneRequestIsInFlightWhileAPageLoads()
	{
		using (var h = new Harness()) {
			AddPlayers(h);
			AddMe(h, 88, 13);
			GameObject menu;
			ClientWork client = SignIn(h, "StartVKMode", out menu);
			OpenTable(menu);
			int frames = h.Server.FramesReceived;

			GameObject down = GameObject.Find("ShowMoreDownButton");
			EngineHost.Click(down);
			Assert.False(down.GetComponent<Button>().interactable);
			EngineHost.Click(down);
			EngineHost.Click(GameObject.Find("ToUserRatingButton"));
			EngineHost.SendMessage(GameObject.Find("canvasRatingTable"), "SetCurrentTableType", 0);
			Loaded(client);

			Assert.Equal(frames + 1, h.Server.FramesReceived);
			Assert.Equal("gold silver bronze 4 5 6 7 8 9 10 11 12 13 14 15* 16 17 down", Layout());
			Assert.True(GameObject.Find("ShowMoreDownButton").GetComponent<Button>().interactable);
		}
	}

	[Fact]
	public void ServerLostWhileLoadingTheTableLeadsBackToTheGameModes()
	{
		using (var h = new Harness()) {
			AddPlayers(h);
			GameObject menu;
			ClientWork client = SignIn(h, "StartGuestMode", out menu);
			h.Server.Stop();

			EngineHost.SendMessage(menu, "RatingButtonClick");
			Assert.Equal("Loading...", GameObject.Find("checkInternetConnectionText").GetComponent<Text>().text);
			Assert.True(Harness.RunUntil(() => GameObject.Find("ratingButton").GetComponent<Image>().enabled, 60));
			Assert.False(Shown("canvasRatingTable"));
			Assert.False(client.IsConnectedToServer());
		}
	}

	[Theory]
	[InlineData("StartVKMode", 1, "556")]
	[InlineData("StartGooglePlusMode", 2, "g556")]
	public void GuestSeesElevenRowsUnderTheSignInShadowAndSignsInFromThere(string method, byte socialNetType, string socialID)
	{
		using (var h = new Harness()) {
			AddPlayers(h);
			GameObject menu;
			ClientWork client = SignIn(h, "StartGuestMode", out menu);
			OpenTable(menu);
			Assert.Equal(12, client.user.ratingTableList.Count);
			Assert.Equal("gold silver bronze 4 5 6 7 8 9 10 11", Layout());
			Assert.True(utils.FindChildByName(GameObject.Find("canvasRatingTable"), "ratingShadow").activeSelf);

			// the shadow's VK and Google Play buttons
			VKPlugin.SignInAccount = new VKPlugin.Account { Id = 556, FirstName = "Olga", LastName = "Sidorova" };
			GooglePlayGames.PlayGamesPlatform.Activate();	// done once a process, by the first main menu
			GooglePlayGames.PlayGamesPlatform.SignInAccount = new GooglePlayGames.PlayGamesPlatform.Account { Id = "g556", Name = "Olga Sidorova" };
			EngineHost.SendMessage(menu, method);
			Assert.False(Shown("canvasRatingTable"));
			Assert.True(Harness.RunUntil(() => client.IsReadyToWorkWithServer() && InMenu()));
			ServerUser me = h.Server.FindUserBySocialID(socialNetType, socialID);
			Assert.NotNull(me);
			Assert.Equal(me.UserID, client.user.userID);

			OpenTable(menu);
			Assert.False(utils.FindChildByName(GameObject.Find("canvasRatingTable"), "ratingShadow").activeSelf);
			Assert.Equal("gold silver bronze 4 5 6 7 8 9 down me22", Layout());
			Assert.Equal("Olga Sidorova", Child(GameObject.Find("ToUserRatingButton"), "name1"));
			Harness.AssertNoException();
		}
	}
}
