/*
 * Tests Score on its own, with no stage: time and score only change while Enable is set, the clock
 * stops at zero, the time bonus counts once, and achievements are bits. Host.Reset comes first in
 * the test that creates a GameObject for the time sprite.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The rules the battle rests on: score, clock, highscore and achievements.</summary>
	public class GameRuleTests
	{
		[Fact]
		public void Score_CountsOnlyWhileEnabled_AndTheClockStopsAtZero()
		{
			Host.Reset();
			var score = new Score();
			var time = new GameObject("Time").AddComponent<UISpriteNumber>();
			score.AttachTimeSprite(time);
			// The second argument is the highscore (10), the third the seconds left, and the
			// fourth the achievement bits.
			score.Reset(0, 10, 2.5f, 0);
			score.DecreaseTime(1f);
			score.AddScoreItem(1);
			// Disabled, neither the clock nor the score moved.
			Assert.Equal((2.5f, 0), (score.RemainTime, score.GetValue()));
			score.Enable = true;
			score.DecreaseTime(1f);
			// 2.5 − 1 leaves 1.5 seconds, which reads as 2, both from GetRemainTime and on the
			// sprite.
			Assert.Equal(2, score.GetRemainTime());
			Assert.Equal(2, time.number);
			score.DecreaseTime(5f);
			// 1.5 − 5 stops at 0 rather than going negative.
			Assert.Equal(0f, score.RemainTime);
		}

		[Fact]
		public void Score_HighscoreCountsTheTimeBonusOnce()
		{
			var score = new Score();
			score.Reset(0, 10, 30f, 0);
			score.Enable = true;
			score.AddScoreItem(5);
			Assert.False(score.IsHighscore());
			Assert.Equal(10, score.GetHighscore());
			// The result highscore is 5 points plus the 30 seconds left, 35, before any bonus is
			// added.
			Assert.Equal(35, score.GetResultHighscore());
			score.AddTimeBonus();
			score.AddTimeBonus();
			Assert.Equal(35, score.GetValue());
			Assert.Equal(35, score.GetResultHighscore());
			Assert.True(score.IsHighscore());
			Assert.Equal(35, score.GetHighscore());
		}

		[Fact]
		public void Score_AchievementsAreBits()
		{
			var score = new Score();
			score.Reset(0, 0, 60f, 0b100);
			score.SetAchievement(0, true);
			score.SetAchievement(2, false);
			score.SetAchievement(1, true);
			// Starting from 0b100: setting bit 0, clearing bit 2 and setting bit 1 gives 0b011.
			Assert.Equal(0b011, score.GetAchievement());
		}
	}
}
