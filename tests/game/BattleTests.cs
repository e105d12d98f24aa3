/*
 * Plays whole battles through the Battle helpers and checks the state machine and its screens:
 * Start builds the main scene and switches to a stage, Contact stands in for collisions, and
 * Engine.Run and Engine.Step advance frames. Each test reaches a state (Play, Clear, GameOver,
 * Pause) and then checks what follows on the clock: views that appear after about a second, wipes,
 * saved data, and switches to the splash, title or next stage. Most assertions depend on the time
 * waited before them, so changing a Run length can move a check before or after the transition it
 * watches.
 */
using System.Collections.Generic;
using System.Linq;
using GameKit;
using UnityEngine;
using Xunit;
using static Tests.Battle;

namespace Tests
{
	public class BattleTests
	{
		[Fact]
		public void Start_ReadsTheMapPlacesThePlayerAndRunsTheClock()
		{
			// The screen is covered when the stage starts; the battle uncovers it.
			using var locale = new CommaLocale();
			Start(2, covered: true);
			Assert.Equal(BattleController.StateType.Play, Game.State);
			Assert.Equal("evening", Game.Environment);
			// Colors are compared as printed strings, so float error below the printed precision
			// does not fail the check; the blue channel is the byte 136 scaled to 0–1.
			Assert.Equal(new Color(1f, 0.8f, 136 / 255f, 1f).ToString(), Game.BackgroundColor.ToString());
			Assert.Equal(0.8f, RenderSettings.ambientLight.r, 3);
			Assert.False(Game.GhostIsAppearable);
			Assert.Equal(new Vector3(2, 2.5f, 0), Player.transform.position);
			// One tuple checks the score and the clock at the start of the stage: 0 points and 60
			// seconds.
			Assert.Equal(("0", "60"), (Number("Dashboard/ScoreFrame/ScoreNumber"), Number("Dashboard/TimeFrame/TimeNumber")));
			Assert.True(MusicManager.IsPlaying());
			Assert.True(Everyplay.IsRecording());
			Assert.False(Wipe.IsCovered);
			// Ten seconds of frames take the clock from 60 to 50.
			Engine.Run(10f);
			Assert.Equal("50", Number("Dashboard/TimeFrame/TimeNumber"));
		}

		[Fact]
		public void StaffRoll_HidesTheClockAndScore()
		{
			Start(1000);
			Assert.False(UI.Find("Dashboard/TimeFrame").gameObject.activeSelf);
			Assert.True(UI.Find("Dashboard/Staffroll").gameObject.activeSelf);
			// Seventy seconds is past the 60 a normal stage's clock allows, yet the state is still
			// Play.
			Engine.Run(70f, 0.5f);
			Assert.Equal(BattleController.StateType.Play, Game.State);
		}

		[Fact]
		public void Clear_SavesCountsTheBonusAndUnlocks()
		{
			Start(1);
			// Together these three contacts are expected to give 2 points before the time bonus;
			// the saved highscore is checked as 2 + remain.
			Contact("Player(Clone)", "Score1");
			Contact("Player(Clone)", "Score1");
			Contact("Player(Clone)", "Score2");
			Engine.Step(0.03f);
			Contact("Player(Clone)", "Star1");
			// Runs until Time.time falls on a whole second: for example, at 0.53 it runs 9.47
			// seconds, to 10.0. The remaining time is then read on a second boundary.
			Engine.Run(10f - Time.time % 1f);
			int remain = Game.Score.GetRemainTime();
			Contact("Player(Clone)", "Goal");
			Assert.Equal(BattleController.StateType.Clear, Game.State);
			var data = GameData.Data.Instance;
			// Index 0 holds stage 1's entry. Star1 sets achievement bit 1, so the saved value is
			// 0b10 = 2.
			Assert.Equal(2 + remain, ((List<int>)data.Get("highscores"))[0]);
			Assert.Equal(2, ((List<int>)data.Get("achievements"))[0]);
			Assert.Equal(2, data.Get<int>("unlockedStage"));
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "gamedata.json")));
			// The Clear view appears between 0.9 and 1.1 seconds after the goal.
			Engine.Run(0.9f);
			Assert.False(Shown("Clear"));
			Engine.Run(0.2f);
			Assert.True(Shown("Clear"));
			Assert.True(UI.Find("View/Clear/Stars/Star1").gameObject.activeSelf);
			Assert.False(UI.Find("View/Clear/Stars/Star0").gameObject.activeSelf);
			// The bonus counts into the score as the time counts down; a tap skips to the end.
			Assert.True(int.Parse(Number("View/Clear/TimeNumber")) < remain);
			Assert.False(UI.Find("View/Clear/NewIcon").gameObject.activeSelf);
			// A single frame with the touch down is enough to skip the count; no frame runs after
			// the release before the checks.
			Engine.SetTouch(true, 100, 100);
			Engine.Step(0.03f);
			Engine.SetTouch(false, 100, 100);
			// After the skip the full bonus is in the score, the clock shows 0, and the new
			// highscore is flagged.
			Assert.Equal((2 + remain).ToString(), Number("View/Clear/ScoreNumber"));
			Assert.Equal("0", Number("View/Clear/TimeNumber"));
			Assert.Equal((2 + remain).ToString(), Number("View/Clear/HighscoreNumber"));
			Assert.True(UI.Find("View/Clear/NewIcon").gameObject.activeSelf);
		}

		[Fact]
		public void StaffRollCleared_GoesToTheSplash()
		{
			Start(1000);
			Contact("Player(Clone)", "Goal");
			Assert.Equal(BattleController.StateType.Clear, Game.State);
			// After 2.5 seconds the battle has given way to the splash, with the wipe off; after
			// 2.5 more the splash has given way to the title.
			Engine.Run(2.5f);
			Assert.NotNull(GameObject.Find("SplashController/UIRoot"));
			Assert.Null(GameObject.Find("BattleController"));
			Assert.False(Wipe.IsCovered);
			Engine.Run(2.5f);
			Assert.NotNull(GameObject.Find("TitleController/UIRoot"));
			Assert.Null(GameObject.Find("SplashController/UIRoot"));
		}

		[Theory]
		[InlineData("fall")]
		[InlineData("enemy")]
		[InlineData("time")]
		public void GameOver_ShowsItsViewAfterASecond(string way)
		{
			Start(1);
			// Three routes to game over: falling below the ground (y = −5), touching an enemy, or
			// letting the 60-second clock run out.
			switch (way)
			{
				case "fall": Player.transform.position = new Vector3(20, -5, 0); Engine.Step(0.03f); break;
				case "enemy": Contact("Player(Clone)", "Enemy"); break;
				case "time": Engine.Run(60f, 0.5f); break;
			}
			Assert.Equal(BattleController.StateType.GameOver, Game.State);
			// Scoring stops at game over, and the view only appears after a second.
			Assert.False(Game.Score.Enable);
			Assert.False(Shown("Gameover"));
			Engine.Run(1.1f);
			Assert.True(Shown("Gameover"));
			Assert.True(IMobileSdkAdsUnityPlugin.IMobile.IconsShown);
		}

		[Theory]
		[InlineData("back")]
		[InlineData("button")]
		[InlineData("app")]
		public void Pause_StopsTimeAndResumes(string way)
		{
			Start(1);
			// Taking the grow item first lets the paused run below show that the grow timer stops
			// as well; in PlayerTests, growing ends within about 5.5 seconds, less than the 6
			// seconds paused here.
			Contact("Player(Clone)", "GrowItem");
			if (way == "back") { Engine.PressKey(KeyCode.Escape); Engine.Step(0.03f); }
			else if (way == "button") Engine.Click("BattleController/Root/UIRoot/Dashboard", "OnTapPause");
			else Engine.Broadcast("OnApplicationPause", true);
			Assert.Equal(BattleController.StateType.Pause, Game.State);
			Assert.True(Shown("Pause"));
			Assert.True(Everyplay.IsPaused());
			// The three ways share the pause from here on: one of them follows it through.
			if (way != "back") return;
			// The clock reading must not change over 6 paused seconds, and must change within 5
			// seconds of resuming.
			string time = Number("Dashboard/TimeFrame/TimeNumber");
			Engine.Run(6f);
			Assert.Equal(time, Number("Dashboard/TimeFrame/TimeNumber"));
			Assert.True(Player.isGrowing());
			Engine.Click("BattleController/Root/UIRoot/View/Pause", "OnTapResume");
			Assert.False(Shown("Pause"));
			Assert.Equal(BattleController.StateType.Play, Game.State);
			Assert.False(Everyplay.IsPaused());
			Engine.Run(5f);
			Assert.NotEqual(time, Number("Dashboard/TimeFrame/TimeNumber"));
			// The score rising to 1 shows that item contacts count again after the resume.
			Contact("Player(Clone)", "Score1");
			Assert.Equal("1", Number("Dashboard/ScoreFrame/ScoreNumber"));
		}

		/// <summary>
		/// Asks for game over directly, then waits past the one-second delay before the Gameover
		/// view appears.
		/// </summary>
		static void GameOver()
		{
			Game.RequestGameOver();
			Engine.Run(1.1f);
		}

		[Fact]
		public void Retry_PlaysTheStageAgain()
		{
			Start(2);
			// No frame runs after the fall; the 1.1-second run both detects the game over and
			// shows its view.
			Player.transform.position = new Vector3(20, -5, 0);
			Engine.Run(1.1f);
			Engine.Click("BattleController/Root/UIRoot/View/Gameover", "OnTapRetry");
			Assert.False(IMobileSdkAdsUnityPlugin.IMobile.IconsShown);
			Assert.True(Wipe.IsCovered);
			Engine.Run(0.6f);
			// After 0.6 seconds the same stage (stage 2, "evening") is playing again with a full
			// clock, and it is still playing a second later.
			Assert.Equal(BattleController.StateType.Play, Game.State);
			Assert.Equal("evening", Game.Environment);
			Assert.False(Shown("Gameover"));
			Assert.Equal("60", Number("Dashboard/TimeFrame/TimeNumber"));
			Engine.Run(1f);
			Assert.Equal(BattleController.StateType.Play, Game.State);
		}

		[Fact]
		public void Home_GoesToTheTitleWithTheStage()
		{
			Start(2);
			GameOver();
			Engine.Click("BattleController/Root/UIRoot/View/Gameover", "OnTapHome");
			Engine.Run(1f);
			Assert.NotNull(GameObject.Find("TitleController/UIRoot"));
			Assert.False(Wipe.IsCovered);
			Assert.Null(GameObject.Find("BattleController"));
			// Starting from the title plays stage 2 again, the stage that was left.
			Engine.Click("TitleController", "OnTapStart");
			Engine.Run(0.5f);
			Assert.Equal("evening", Game.Environment);
		}

		[Theory]
		[InlineData(1, "evening")]
		[InlineData(16, "night")]
		public void Next_GoesToTheNextStageAndAfterSixteenTheStaffRoll(int stage, string environment)
		{
			Start(stage);
			GameObject block = Find("Block(Clone)");
			// Stage 1 leads to an "evening" stage and stage 16 to a "night" one.
			Contact("Player(Clone)", "Goal");
			Engine.Run(1.1f);
			Engine.Click("BattleController/Root/UIRoot/View/Clear", "OnTapNext");
			Engine.Run(0.2f);
			Assert.Equal(environment, Game.Environment);
			Assert.Equal(BattleController.StateType.Play, Game.State);
			// Stage 1's blocks are pooled, and the next stage takes them back.
			Assert.Equal(stage == 1, block && block.activeInHierarchy);
		}

		[Fact]
		public void Video_PlaysTheLastRecordingOnceInTwoSeconds()
		{
			Start(1);
			GameOver();
			// Three quick taps play the last recording only once, and recording stops; a tap after
			// 2.1 seconds plays it again.
			for (int i = 0; i < 3; i++) Engine.Click("BattleController/Root/UIRoot/View/Gameover", "OnTapVideo");
			Assert.Equal(1, Everyplay.PlayedRecordings);
			Assert.False(Everyplay.IsRecording());
			Engine.Run(2.1f);
			Engine.Click("BattleController/Root/UIRoot/View/Gameover", "OnTapVideo");
			Assert.Equal(2, Everyplay.PlayedRecordings);
		}
	}
}
