using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The single-player tutorial (issue 9, job 9): the first single game goes through its screens.</summary>
public class TutorialSingleTests
{
	/// <summary>The "tutorSingle" scene: the tutorial's canvas with its screens, the stone counter it sets,
	/// and the script whose "next" button moves on.</summary>
	static void BuildTutorial(int screens)
	{
		GameObject canvas = new GameObject("canvasTutorial");
		for (int i = 0; i < screens; i++) {
			GameObject screen = new GameObject("tutorial" + i);
			screen.transform.SetParent(canvas.transform, false);
		}
		new GameObject("stoneCountText").AddComponent<Text>();
		new GameObject("tutorialSingleScript").AddComponent<tutorialSingleScript>();
	}

	static bool ScreenShown(int id)
	{
		return GameObject.Find("canvasTutorial/tutorial" + id) != null;
	}

	[Fact]
	public void FirstSingleGameGoesThroughTheTutorialScreensThenTheGame()
	{
		using (var h = new Harness()) {
			var loaded = new System.Collections.Generic.List<string>();
			EngineHost.SceneLoader = name => {
				loaded.Add(name);
				if (name == "tutorSingle")
					BuildTutorial(3);
			};
			new GameObject("tools").AddComponent<utils>().PlaySingleClick();
			Assert.Equal("tutorSingle", Application.loadedLevelName);
			EngineHost.Frame();

			tutorialSingleScript tutorial = GameObject.Find("tutorialSingleScript").GetComponent<tutorialSingleScript>();
			string[] counts = { "4", "1", "4" };
			for (int id = 0; id < 3; id++) {
				Assert.Equal(id, tutorial.currTutorialID);
				for (int other = 0; other < 3; other++)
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
