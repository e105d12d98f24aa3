using UnityEngine;

/// <summary>
/// The battle's score and clock: items count one point each and the time runs down, both only
/// while Enable; the time left is counted into the score once as its bonus. One bit of the
/// achievements a collected achievement item. The attached numbers show the score and the time.
/// </summary>
public class Score
{
	private int mValue;
	private int mHighscore;
	private int mAchievement;
	private bool mTimeBonusAdded;
	private UISpriteNumber mScoreSprite;
	private UISpriteNumber mTimeSprite;

	public bool Enable { get; set; }

	public float RemainTime { get; private set; }

	public Score()
	{
		RemainTime = 60f;
	}

	public void Reset(int score, int highscore, float timeLimit, int achievement)
	{
		mValue = score;
		mHighscore = highscore;
		RemainTime = timeLimit;
		mAchievement = achievement;
		mTimeBonusAdded = false;
		UpdateSprites();
	}

	public void AttachScoreSprite(UISpriteNumber sprite)
	{
		mScoreSprite = sprite;
	}

	public void AttachTimeSprite(UISpriteNumber sprite)
	{
		mTimeSprite = sprite;
	}

	public void DecreaseTime(float deltaTime)
	{
		if (Enable)
		{
			RemainTime = Mathf.Max(0f, RemainTime - deltaTime);
			UpdateSprites();
		}
	}

	public void AddScoreItem(int count)
	{
		if (Enable)
		{
			mValue += count;
			UpdateSprites();
		}
	}

	/// <summary>The whole seconds left, as the clock shows them.</summary>
	public int GetRemainTime()
	{
		return (int)System.Math.Ceiling(RemainTime);
	}

	public int GetValue()
	{
		return mValue;
	}

	public int GetHighscore()
	{
		return System.Math.Max(mHighscore, mValue);
	}

	public bool IsHighscore()
	{
		return mValue > mHighscore;
	}

	/// <summary>The highscore to keep: the score with its time bonus, if that beats the old one.</summary>
	public int GetResultHighscore()
	{
		return System.Math.Max(mHighscore, mTimeBonusAdded ? mValue : mValue + GetRemainTime());
	}

	public void AddTimeBonus()
	{
		if (!mTimeBonusAdded)
		{
			mTimeBonusAdded = true;
			mValue += GetRemainTime();
			UpdateSprites();
		}
	}

	public int GetAchievement()
	{
		return mAchievement;
	}

	public void SetAchievement(int id, bool achieved)
	{
		mAchievement = achieved ? (mAchievement | (1 << id)) : (mAchievement & ~(1 << id));
	}

	private void UpdateSprites()
	{
		if (mScoreSprite != null)
		{
			mScoreSprite.number = mValue;
		}
		if (mTimeSprite != null)
		{
			mTimeSprite.number = GetRemainTime();
		}
	}
}
