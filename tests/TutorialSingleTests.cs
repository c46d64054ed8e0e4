/*
 * Starts the first single-player game with a scene loader that records each scene name, then walks
 * the tutorial one Next click at a time. At each step exactly one screen is present and the stone
 * count matches that screen. The stored tutorial value stays 0 until the last screen is passed,
 * then reads 2. A later single game loads the game scene directly.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The single-player tutorial: the first single game goes through its screens.</summary>
public class TutorialSingleTests
{
	static bool ScreenShown(int id)
	{
		return GameObject.Find("canvasTutorial/tutorial" + id) != null;
	}

	[Fact]
	public void FirstSingleGameGoesThroughTheTutorialScreensThenTheGame()
	{
		using (var h = new Harness()) {
			var loaded = new System.Collections.Generic.List<string>();
			// The tutorial's objects are built only when the tutorial scene is requested, so the
			// lookups below find them; every other name is just recorded.
			EngineHost.SceneLoader = name => {
				loaded.Add(name);
				if (name == SingleScene.TutorialSceneName)
					SingleScene.BuildTutorial();
			};
			new GameObject("tools").AddComponent<utils>().PlaySingleClick();
			Assert.Equal("tutorSingle", Application.loadedLevelName);
			EngineHost.Frame();

			tutorialSingleScript tutorial = GameObject.Find("tutorialSingleScript").GetComponent<tutorialSingleScript>();
			// One expected count per screen; the array length also sets how many Next clicks the
			// loop makes, so the fourth click leaves the tutorial.
			string[] counts = { "4", "1", "4", "4" };
			for (int id = 0; id < counts.Length; id++) {
				Assert.Equal(id, tutorial.currTutorialID);
				// Walks every screen id, so a leftover or missing screen object fails the step.
				for (int other = 0; other < counts.Length; other++)
					Assert.Equal(other == id, ScreenShown(other));
				Assert.Equal(counts[id], GameObject.Find("stoneCountText").GetComponent<Text>().text);
				Assert.Equal(0, EncryptedPlayerPrefs.GetInt("singleTutorial", 0));
				tutorial.buttonNextClick();
			}
			Assert.Equal(new[] { "tutorSingle", "single" }, loaded);
			Assert.Equal(2, EncryptedPlayerPrefs.GetInt("singleTutorial", 0));

			// the next single game starts at once
			new GameObject("tools").AddComponent<utils>().PlaySingleClick();
			Assert.Equal(new[] { "tutorSingle", "single", "single" }, loaded);
			lock (EngineHost.Logs)
				Assert.DoesNotContain(EngineHost.Logs, l => l.Contains("Exception"));
		}
	}
}
