namespace GameKit {
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Task chain service.
/// タスクのチェインを実現するためのサービス
/// </summary>
public class TaskChainService : Service {
	/// <summary>
	/// Tasks the queue.
	/// 使用時には
	/// Dictionary<Action, float> taskChain = service.TaskQueue();//Serviceを取得(ServiceUtil経由で) 引数がないAction型をセットしてDictionary型を返す
	/// </summary>
	/// <returns>The queue.</returns>
	public Dictionary<Action, float> TaskQueue(){
		// Returns a new empty dictionary on each call.
		Dictionary<Action, float> taskChain = new Dictionary<Action, float>();
		return taskChain;
	}
	/// <summary>
	/// Doing the task chain.
	/// TaskQueueをセットしたDictionaryが引数
	/// </summary>
	/// <returns>The task chain.</returns>
	/// <param name="taskChain">Task chain.</param>
	public void DoTaskChain(Dictionary<Action, float> taskChain){
		StartCoroutine(doTask(taskChain));
	}
	
	IEnumerator doTask(Dictionary<Action, float> taskChain){
		// Each action runs, then its value is waited in seconds. A zero or negative value lets the
		// next action run in the same frame.
		foreach(KeyValuePair<Action, float> item in taskChain){//forでループさせ順々にActionを終了後に処理させる
			Action action = item.Key;
			float interval = item.Value;
			action();
			if (interval > 0f) {
				yield return new WaitForSeconds(interval);
			}
		}
	}
	
}
}
