using System;
using UnityEngine;

/// <summary>
/// A number shown as digits. It can count to another number over a time, calling back at the
/// end; a skip ends the count at once.
/// </summary>
public class UISpriteNumber : MonoBehaviour
{
	public int number;

	private int mFrom;
	private int mTo;
	private float mDuration;
	private float mElapsed;
	private Action mOnFinished;
	private bool mTweening;

	public void TweenNumberTo(int to, float duration, Action onFinished)
	{
		mFrom = number;
		mTo = to;
		mDuration = duration;
		mElapsed = 0f;
		mOnFinished = onFinished;
		mTweening = true;
		if (duration <= 0f)
		{
			SkipTween();
		}
	}

	public void SkipTween()
	{
		if (mTweening)
		{
			mTweening = false;
			number = mTo;
			if (mOnFinished != null)
			{
				mOnFinished();
			}
		}
	}

	void Update()
	{
		if (mTweening)
		{
			mElapsed += Time.deltaTime;
			if (mElapsed >= mDuration)
			{
				SkipTween();
			}
			else
			{
				number = mFrom + (int)((mTo - mFrom) * (mElapsed / mDuration));
			}
		}
	}
}
