/*
 * On click, queues five logging actions with wait times for TaskChainService, which runs each one
 * and then waits its time.
 */
using UnityEngine;
using System.Collections.Generic;
using GameKit;

public class TestTaskChainService : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void OnClick(){
		var service = ServiceUtil.Service<TaskChainService>();
		Dictionary<System.Action, float> taskChain = new Dictionary<System.Action, float>(); 
		// Run in the order added from time t: task1 logs at t, task2 at t+3, task3 and task4 at
		// t+5, and task5 at t+7.5.
		taskChain.Add(()=>{Debug.Log("this is task1 / Time : " + Time.time);}, 3f);
		taskChain.Add(()=>{Debug.Log("this is task2 / Time : " + Time.time);}, 2f);
		taskChain.Add(()=>{Debug.Log("this is task3 / Time : " + Time.time);}, 0f);
		taskChain.Add(()=>{Debug.Log("this is task4 / Time : " + Time.time);}, 2.5f);
		taskChain.Add(()=>{Debug.Log("this is task5 / Time : " + Time.time);}, 0f);
		
		service.DoTaskChain(taskChain);
	}
}
