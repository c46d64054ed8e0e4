using System;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The single-player game: its jobs through the scripts of the "single" scene, against the
/// server stand-in, and the rules they rest on (the save price, the settle rule, the strip's wrap-around).
/// </summary>
public class SingleModeTests
{
	/// <summary>
	/// The "single" scene as the example builds it, with the "scripts" object that the main menu leaves
	/// (ClientWork, the game mode, the saved settings). The camera starts at y 0 (the screen spans y -5..5)
	/// and follows a stone that lands above y 0; the tower stands on "floor" (a stone lying on it is at
	/// y 1); "ground" is below it; the chooser strip hangs from the camera 3.5 above its centre.
	/// </summary>
	class Scene
	{
		public readonly ClientWork Client;
		public readonly singleMode Single;
		public readonly stonesChooserScript Chooser;
		public readonly Camera Camera;
		public readonly GameObject Floor, Ground;

		public Scene(Harness h, bool connect = true, bool chooser = true)
		{
			Client = h.AddClient();
			Client.gameObject.AddComponent<gameMode>();
			Client.gameObject.AddComponent<stats>();
			Harness.Sfx();
			if (connect)
				Assert.True(Harness.Connect(Client));
			Single = SingleScene.Build().GetComponent<singleMode>();
			Camera = Single.cameraMain;
			Floor = GameObject.Find("floor");
			Ground = Single.ground;
			GameObject strip = GameObject.Find("stoneChooserPanel");
			if (chooser)
				Chooser = strip.GetComponent<stonesChooserScript>();
			else
				strip.SetActive(false);   // a scene without the strip: singleMode finds none when it starts
			EngineHost.Frame();
		}

		public GameObject Current => GameObject.FindGameObjectWithTag("RawStone");

		/// <summary>The finger presses the strip's centre stone and pulls it down out of the strip; the
		/// stone is then the player's, still under the finger.</summary>
		public GameObject Pull()
		{
			HostInput.Press(Chooser.gameObject);
			for (int i = 0; i < 60 && Current == null; i++) {
				Vector3 at = Chooser.transform.position;
				HostInput.MoveTo(at.x, at.y - 2.5f);
				EngineHost.Frame();
			}
			Assert.NotNull(Current);
			return Current;
		}

		/// <summary>The finger lets go, the stone falls to (x, y) and touches what lies there.</summary>
		public void Land(GameObject stone, float x, float y, GameObject on)
		{
			HostInput.Release();
			EngineHost.Frame();
			stone.transform.position = new Vector3(x, y, stone.transform.position.z);
			EngineHost.SendMessage(stone, "OnCollisionEnter2D", EngineHost.Collision(on));
		}

		/// <summary>The tower's bodies go to sleep; the next stone is offered once the settle rule sees it.</summary>
		public void Settle()
		{
			foreach (GameObject stone in GameObject.FindGameObjectsWithTag("Stone"))
				stone.GetComponent<Rigidbody2D>().Sleep();
			Assert.True(Harness.RunUntil(() => !Single.waitToStopStones, 3f));
		}

		public GameObject LandOnFloor()
		{
			GameObject stone = Pull();
			Land(stone, 0f, 1f, Floor);
			Settle();
			return stone;
		}

		public bool Offered => Chooser.GetComponent<Image>().enabled;
	}

	static bool Shown(string name)
	{
		GameObject go = GameObject.Find(name);
		Behaviour b = (Behaviour)go.GetComponent<Image>() ?? (Behaviour)go.GetComponent<Text>() ?? go.GetComponent<Canvas>();
		return b.enabled;
	}



	static void Near(float expected, float actual, float within = 0.01f)
	{
		Assert.InRange(actual, expected - within, expected + within);
	}

	// ---- 1. Start a game ----

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void StartFillsTheStripAndHandsOutTheFirstStone(bool chooser)
	{
		using (var h = new Harness()) {
			GameObject leftover = new GameObject("stoneFromLastGame");
			leftover.tag = "RawStone";
			var s = new Scene(h, false, chooser);

			Assert.True(leftover == null);
			if (chooser) {
				Assert.Equal(3, s.Chooser.currentStonesArray.Count);
				for (int i = 0; i < 3; i++) {
					GameObject copy = (GameObject)s.Chooser.currentStonesArray[i];
					Assert.Equal("stone" + (i + 1), copy.name);
					Assert.Equal("chooserStone", copy.tag);
					Assert.Same(s.Chooser.transform, copy.transform.parent);
					Assert.False(copy.GetComponent<stoneTransform>().enabled);
					Assert.True(copy.GetComponent<SpriteRenderer>().enabled);
				}
				Assert.Equal(1, stonesChooserScript.GetStoneID((GameObject)s.Chooser.currentStonesArray[0]));
				Assert.Equal(1, s.Chooser.GetCurrentStoneID());
				Assert.True(s.Offered);
				Assert.True(s.Chooser.GetComponent<BoxCollider2D>().enabled);
				Assert.True(Shown("stonesRightButton") && Shown("stonesLeftButton"));
				Assert.Null(s.Current);
			} else {
				GameObject stone = s.Current;
				Assert.NotNull(stone);
				Assert.StartsWith("stone", stone.name);
				Assert.True(stone.GetComponent<Animation>().isPlaying);
				Assert.True(stone.GetComponent<stoneTransform>().enabled);
				Assert.True(stone.transform.GetChild(0).gameObject.activeSelf);
			}
			Harness.AssertNoException();
		}
	}

	// ---- 2. Choose a stone ----

	[Fact]
	public void ArrowsAndASwipeMoveTheStripAndAPulledStoneBecomesTheCurrentOne()
	{
		using (var h = new Harness()) {
			var s = new Scene(h, false);

			EngineHost.Click(GameObject.Find("stonesRightButton"));
			Assert.True(Harness.RunUntil(() => !s.Chooser.AreYouMovingNow(), 2f));
			Assert.Equal(2, s.Chooser.GetCurrentStoneID());
			EngineHost.Click(GameObject.Find("stonesLeftButton"));
			Assert.True(Harness.RunUntil(() => !s.Chooser.AreYouMovingNow(), 2f));
			Assert.Equal(1, s.Chooser.GetCurrentStoneID());

			// a swipe to the left, 1.5 units in a tenth of a second
			HostInput.MoveTo(0f, 3.5f);
			EngineHost.SendMessage(s.Chooser.gameObject, "OnMouseDown");
			for (int i = 1; i <= 3; i++) {
				HostInput.MoveTo(-0.5f * i, 3.5f);
				EngineHost.Frame();
			}
			EngineHost.SendMessage(s.Chooser.gameObject, "OnMouseUp");
			Assert.True(Harness.RunUntil(() => !s.Chooser.AreYouMovingNow(), 2f));
			Assert.Equal(2, s.Chooser.GetCurrentStoneID());
			Near(11.88f, s.Chooser.virtPositionX);

			GameObject stone = s.Pull();
			Assert.Equal("stone2", stone.name);
			Assert.DoesNotContain(stone, s.Chooser.currentStonesArray.ToArray());
			Assert.False(s.Offered);
			Assert.True(stone.GetComponent<stoneTransform>().enabled);
			Assert.False(stone.GetComponent<stoneNetwork>().enabled);
			for (int i = 0; i < 2; i++) {
				Assert.True(stone.transform.GetChild(i).gameObject.activeSelf);
				Assert.True(stone.transform.GetChild(i).GetComponent<stoneRotate>().enabled);
			}
			Harness.AssertNoException();
		}
	}

	// ---- 3. Move and turn the stone ----

	[Fact]
	public void HeldStoneFollowsThePointerAndAHandleTurnsIt()
	{
		using (var h = new Harness()) {
			var s = new Scene(h, false);
			GameObject stone = s.Pull();
			Vector3 start = stone.transform.position;

			// still held from the strip: the stone keeps its offset from the finger
			HostInput.MoveTo(2f, 1f);
			EngineHost.Run(0.5f);
			Near(start.x + 2f, stone.transform.position.x);
			Near(start.y - (s.Chooser.transform.position.y - 2.5f) + 1f, stone.transform.position.y);
			EngineHost.MouseUp(HostInput.ScreenPoint(new Vector3(2f, 1f, 0f)));
			EngineHost.Frame();

			// a new press drags from where the stone is, at most 10 units a second
			Vector3 from = stone.transform.position;
			EngineHost.MouseDown(HostInput.ScreenPoint(new Vector3(5f, -2f, 0f)));
			EngineHost.Frame();
			HostInput.MoveTo(2f, -4f);
			EngineHost.Frame();
			Assert.True(stone.transform.position.x > from.x - 3f + 0.1f);
			EngineHost.Run(0.5f);
			Near(from.x - 3f, stone.transform.position.x);
			Near(from.y - 2f, stone.transform.position.y);
			EngineHost.MouseUp(EngineHost.MousePosition);
			EngineHost.Frame();

			// the right handle points the stone at the finger; the stone does not move meanwhile
			Vector3 at = stone.transform.position;
			GameObject handle = stone.transform.GetChild(0).gameObject;
			EngineHost.SendMessage(handle, "OnMouseDown");
			HostInput.MoveTo(at.x, at.y + 3f);
			EngineHost.Frame();
			Near(90f, stone.transform.rotation.eulerAngles.z);
			Assert.Equal(0f, stone.GetComponent<Rigidbody2D>().gravityScale);
			HostInput.MoveTo(at.x - 3f, at.y);
			EngineHost.Frame();
			Near(180f, stone.transform.rotation.eulerAngles.z);
			Assert.True(at == stone.transform.position);
			EngineHost.SendMessage(handle, "OnMouseUp");
			HostInput.MoveTo(at.x, at.y - 3f);
			EngineHost.Frame();
			Near(180f, stone.transform.rotation.eulerAngles.z);
			Harness.AssertNoException();
		}
	}

	// ---- 4. Land and go on ----

	[Fact]
	public void LandedStoneIsCountedLiftsTheCameraAndTheNextComesWhenTheTowerSleeps()
	{
		using (var h = new Harness()) {
			var s = new Scene(h, false);
			GameObject first = s.Pull();
			s.Land(first, 0f, 1f, s.Floor);

			Assert.Equal("Stone", first.tag);
			Assert.Equal("1", Harness.TextOf("stoneCountText"));
			Assert.Equal("1", Harness.TextOf("stoneCountGOText"));
			Assert.False(first.GetComponent<stoneTransform>().enabled);
			Assert.False(first.transform.GetChild(0).gameObject.activeSelf);
			Assert.Equal(1f, first.GetComponent<Rigidbody2D>().gravityScale);
			Assert.True(s.Single.waitToStopStones);
			SmoothCamera2D cam = s.Camera.GetComponent<SmoothCamera2D>();
			Assert.True(cam.enabled);
			Assert.Same(first, cam.objToFollow);
			EngineHost.Run(0.8f);
			Assert.True(s.Camera.transform.position.y > 1.5f);
			Assert.False(s.Offered);

			s.Settle();
			Assert.True(s.Offered);
			Assert.True(first.GetComponent<Rigidbody2D>().isKinematic);

			GameObject second = s.Pull();
			s.Land(second, 0.2f, 2f, first);
			Assert.Equal("2", Harness.TextOf("stoneCountText"));
			Assert.False(first.GetComponent<Rigidbody2D>().isKinematic);
			Harness.AssertNoException();
		}
	}

	// ---- 5. A fall ----

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void StoneOnTheGroundOpensTheSaveOfferOrWithoutTheServerGameOver(bool connected)
	{
		using (var h = new Harness()) {
			var s = new Scene(h, connected);
			GameObject stone = s.Pull();
			s.Land(stone, 3f, -5f, s.Ground);

			Assert.Equal(connected, s.Single.showSaveMenu);
			if (connected) {
				Assert.Equal(3, s.Single.currentMenuIndex);
				Assert.True(Shown("saveBackground") && Shown("skipButton") && Shown("savePriceButton"));
				Assert.False(Shown("resumeButton") || Shown("goToStoreButton"));
				Assert.Equal("100", Harness.TextOf("stonesLeftPriceText"));
				Assert.True(stone.GetComponent<Rigidbody2D>().isKinematic);
				Assert.False(Shown("pauseButton"));
				Assert.False(s.Single.waitToStopStones);
			} else {
				Assert.Equal(1, s.Single.currentMenuIndex);
				Assert.True(Shown("gameOverBackground"));
				Assert.False(Shown("saveBackground"));
			}
			stone.GetComponent<Rigidbody2D>().Sleep();
			EngineHost.Run(1.5f);
			Assert.False(s.Offered);
			Harness.AssertNoException();
		}
	}

	// ---- 6. Save the tower ----

	[Fact]
	public void PayingPlaysTheTowerBackRemovesTheFallenStoneAndGoesOn()
	{
		using (var h = new Harness()) {
			var s = new Scene(h);
			uint user = s.Client.user.userID;
			GameObject bottom = s.LandOnFloor();
			GameObject top = s.Pull();
			s.Land(top, 0f, 2f, bottom);
			EngineHost.Run(0.3f);
			// the tower sways and the top stone falls off
			for (int i = 1; i <= 10; i++) {
				bottom.transform.position = new Vector3(0.05f * i, 1f, 0f);
				top.transform.position = new Vector3(0.4f * i, 2f - 0.7f * i, 0f);
				EngineHost.Frame();
			}
			EngineHost.SendMessage(top, "OnCollisionEnter2D", EngineHost.Collision(s.Ground));
			Assert.Equal("100", Harness.TextOf("stonesLeftPriceText"));

			s.Single.removeLastStoneButtonClick();
			Assert.Equal(900u, s.Client.user.CoinsNum);
			Assert.True(Harness.RunUntil(() => h.Server.FindUser(user).Coins == 900u));
			Assert.True(Shown("resumeButton"));
			Assert.False(Shown("skipButton"));
			Assert.True(Harness.RunUntil(() => top.GetComponent<spriteFadeOut>().enabled, 3f));
			Assert.True(new Vector3(0f, 2f, 0f) == top.transform.position);
			Assert.True(new Vector3(0f, 1f, 0f) == bottom.transform.position);
			s.Single.resumeAfterSaveTowerClick();   // ignored while the stone fades
			Assert.Equal(3, s.Single.currentMenuIndex);
			Assert.True(Harness.RunUntil(() => top == null, 2f));
			Assert.Single(GameObject.FindGameObjectsWithTag("Stone"));

			s.Single.resumeAfterSaveTowerClick();
			Assert.Equal(-1, s.Single.currentMenuIndex);
			Assert.False(s.Single.showSaveMenu);
			Assert.False(Shown("saveBackground"));
			Assert.True(Shown("pauseButton"));
			Assert.True(s.Offered);
			Harness.AssertNoException();
		}
	}

	/// <summary>Stones taken out of the strip's order: the rescue removes the stone that fell, the one
	/// that landed last, and the game goes on.</summary>
	[Fact]
	public void RescueRemovesTheFallenStoneWhenTheStonesCameOutOfTheStripsOrder()
	{
		using (var h = new Harness()) {
			var s = new Scene(h);
			GameObject bottom = s.LandOnFloor();
			EngineHost.Click(GameObject.Find("stonesRightButton"));
			Assert.True(Harness.RunUntil(() => !s.Chooser.AreYouMovingNow(), 2f));
			GameObject top = s.Pull();
			s.Land(top, 0f, 2f, bottom);
			s.Settle();
			GameObject fallen = s.Pull();
			Assert.Equal("stone2", fallen.name);
			s.Land(fallen, 3f, -5f, s.Ground);

			s.Single.removeLastStoneButtonClick();
			Assert.True(Harness.RunUntil(() => fallen == null, 5f));
			Assert.True(top != null && bottom != null);
			s.Single.resumeAfterSaveTowerClick();
			Assert.True(s.Offered);
			s.Land(s.Pull(), 0f, 3f, top);
			Assert.Equal("3", Harness.TextOf("stoneCountText"));
			Harness.AssertNoException();
		}
	}

	[Fact]
	public void WithTooFewCoinsTheOfferSaysSoAndLeadsToTheStoreAndBack()
	{
		using (var h = new Harness(new ServerOptions { StartCoins = 50 })) {
			var s = new Scene(h);
			s.Land(s.Pull(), 3f, -5f, s.Ground);

			Assert.True(Shown("youDontHaveCoinsImage") && Shown("goToStoreButton"));
			Assert.False(Shown("savePriceButton") || Shown("stonesLeftPriceText"));
			s.Single.removeLastStoneButtonClick();
			EngineHost.Run(0.5f);
			Assert.Equal(50u, s.Client.user.CoinsNum);
			Assert.Equal(50u, h.Server.FindUser(s.Client.user.userID).Coins);

			s.Single.saveTowerShopButtonClick();   // the goToStoreButton
			Assert.True(Shown("canvasStore"));
			Assert.False(Shown("saveBackground"));
			Assert.Equal(0f, Time.timeScale);
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.False(Shown("canvasStore"));
			Assert.Equal(1f, Time.timeScale);
			Assert.True(s.Single.showSaveMenu);
			Assert.True(Shown("saveBackground") && Shown("youDontHaveCoinsImage"));
			Harness.AssertNoException();
		}
	}

	// ---- 7. Game over ----

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void SkippedSaveEndsTheGameKeepsTheBestTowerAndLeaves(bool replay)
	{
		using (var h = new Harness()) {
			var s = new Scene(h);
			uint user = s.Client.user.userID;
			GameObject bottom = s.LandOnFloor();
			s.Land(s.Pull(), 3f, -5f, s.Ground);
			Assert.True(s.Single.showSaveMenu);

			// the skip button, or the back key; either hides the offer
			if (replay) {
				EngineHost.Click(GameObject.Find("skipButton"));
			} else {
				EngineHost.PressKey(KeyCode.Escape);
				EngineHost.Frame();
			}
			Assert.False(Shown("saveBackground"));
			Assert.False(s.Single.showSaveMenu);
			Assert.Equal(1, s.Single.currentMenuIndex);
			Assert.True(Shown("gameOverBackground"));
			Assert.Equal("2", Harness.TextOf("stoneCountGOText"));
			Assert.True(Harness.RunUntil(() => h.Server.FindUser(user).MaxTower == 2));
			Assert.Equal((ushort)2, s.Client.user.maxTower);

			if (replay) {
				s.Single.reloadLevel();
				Assert.Equal("single", Application.loadedLevelName);
			} else {
				EngineHost.PressKey(KeyCode.Escape);
				EngineHost.Frame();
				Assert.Equal("mainMenu", Application.loadedLevelName);
			}
			Assert.True(bottom == null);
			Harness.AssertNoException();
		}
	}

	// ---- 8. Pause and back ----

	[Fact]
	public void BackKeyClosesPauseAndShopAndOpensTheDialogWhoseButtonsResumeOrLeave()
	{
		using (var h = new Harness()) {
			var s = new Scene(h);
			GameObject dialog = GameObject.Find("сanvasDialogBox");

			// the pause button's menu
			EngineHost.Click(GameObject.Find("pauseButton"));
			Assert.True(Shown("pauseBackground"));
			Assert.Equal(0f, Time.timeScale);
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.False(Shown("pauseBackground"));
			Assert.Equal(-1, s.Single.currentMenuIndex);
			Assert.Equal(1f, Time.timeScale);

			s.Single.showShopCoinsPanel();
			Assert.True(Shown("canvasStore"));
			Assert.False(s.Single.GetComponent<stoneDrag>().enabled);
			Assert.False(s.Chooser.gameObject.activeSelf);
			Assert.Equal(0f, Time.timeScale);
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.False(Shown("canvasStore"));
			Assert.True(s.Single.GetComponent<stoneDrag>().enabled);
			Assert.True(s.Chooser.gameObject.activeSelf);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(dialog.GetComponent<Canvas>().enabled);

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			Assert.True(dialog.GetComponent<Canvas>().enabled);
			Assert.Equal(4, s.Single.currentMenuIndex);
			Assert.Equal(0f, Time.timeScale);
			EngineHost.Click(GameObject.Find("DialogBoxNoButton"));
			Assert.False(dialog.GetComponent<Canvas>().enabled);
			Assert.Equal(-1, s.Single.currentMenuIndex);
			Assert.Equal(1f, Time.timeScale);

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Frame();
			EngineHost.Click(GameObject.Find("DialogBoxYesButton"));
			Assert.Equal("mainMenu", Application.loadedLevelName);
			Assert.Equal(1f, Time.timeScale);
			Harness.AssertNoException();
		}
	}

	// ---- rules ----

	/// <summary>The save price by the tower stones that are not fading out: 100 more every 10 stones below
	/// 30, every 5 from 30 on.</summary>
	[Theory]
	[InlineData(1, 0, 100)]
	[InlineData(9, 0, 100)]
	[InlineData(10, 0, 200)]
	[InlineData(29, 0, 300)]
	[InlineData(30, 0, 400)]
	[InlineData(31, 1, 400)]
	[InlineData(31, 2, 300)]
	[InlineData(34, 0, 400)]
	[InlineData(35, 0, 500)]
	[InlineData(42, 0, 600)]
	public void SavePriceBands(int stones, int fading, int price)
	{
		using (var h = new Harness()) {
			var s = new Scene(h);
			for (int i = 0; i < stones; i++) {
				GameObject stone = UnityEngine.Object.Instantiate(s.Single.stones[i % 3]);
				stone.tag = "Stone";
				stone.GetComponent<spriteFadeOut>().enabled = i < fading;
			}

			s.Single.ShowSaveMenu(true);
			Assert.Equal(price.ToString(), Harness.TextOf("stonesLeftPriceText"));
			Harness.AssertNoException();
		}
	}

	/// <summary>The next stone comes once every tower body sleeps after more than 1 s, or after more than
	/// 15 s when the last stone moved less than 0.025 in its latest 1 s window.</summary>
	[Theory]
	[InlineData(true, 0f, 0.9f, false)]
	[InlineData(true, 0f, 1.2f, true)]
	[InlineData(false, 0f, 14.8f, false)]
	[InlineData(false, 0f, 15.2f, true)]
	[InlineData(false, 0.02f, 15.2f, true)]
	[InlineData(false, 0.1f, 20f, false)]
	public void SettleRule(bool sleep, float driftPerSecond, float seconds, bool nextStone)
	{
		using (var h = new Harness()) {
			var s = new Scene(h, false);
			GameObject stone = s.Pull();
			s.Land(stone, 0f, 1f, s.Floor);
			if (sleep)
				stone.GetComponent<Rigidbody2D>().Sleep();

			for (float t = 0f; t < seconds - 0.001f; t += 1f / 30f) {
				stone.transform.position = new Vector3(driftPerSecond * t, 1f, 0f);
				EngineHost.Frame();
			}
			Assert.Equal(!nextStone, s.Single.waitToStopStones);
			Assert.Equal(nextStone, s.Offered);
			Assert.Equal(nextStone, stone.GetComponent<Rigidbody2D>().isKinematic);
			Harness.AssertNoException();
		}
	}

	/// <summary>MoveToPosition glides the strip the short way round (CyclePlusMath), across the wrap
	/// between the last slot and the first, and stops on the slot asked for (a target past the end wraps).</summary>
	[Theory]
	[InlineData(0, 2f, -1, 2)]
	[InlineData(2, 0f, 1, 0)]
	[InlineData(0, 1f, 1, 1)]
	[InlineData(0, 4f, 1, 1)]
	[InlineData(1, 5f, 1, 2)]
	public void StripGlidesTheShortWayRoundToTheSlotAsked(int fromSlot, float toSlots, int direction, int endSlot)
	{
		using (var h = new Harness()) {
			var s = new Scene(h, false);
			const float slot = 11.8832855f;
			Assert.True(s.Chooser.SetCurrentStoneID((byte)(fromSlot + 1)));
			float before = s.Chooser.virtPositionX;

			s.Chooser.MoveToPosition(toSlots * slot, 0f);
			EngineHost.Frame();
			float step = s.Chooser.virtPositionX - before;
			if (Math.Abs(step) > slot)
				step -= Math.Sign(step) * 3 * slot;   // crossed the wrap
			Assert.Equal(direction, Math.Sign(step));
			Assert.True(Harness.RunUntil(() => !s.Chooser.AreYouMovingNow(), 3f));
			Near(endSlot * slot, s.Chooser.virtPositionX);
			Assert.Equal(endSlot + 1, s.Chooser.GetCurrentStoneID());
			Harness.AssertNoException();
		}
	}
}
