/*
 * Runs a callback after a delay by starting a coroutine on one hidden host object, which the first
 * request creates and every later request reuses.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs an action once the seconds have passed.
/// </summary>
public class DelayTask : MonoBehaviour
{
	private static DelayTask instance;

	public static void Request(Action action, float seconds)
	{
		if (instance == null)
		{
			instance = new GameObject("DelayTask").AddComponent<DelayTask>();
		}
		instance.StartCoroutine(Run(action, seconds));
	}

	private static IEnumerator Run(Action action, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}
}
