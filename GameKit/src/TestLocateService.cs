/*
 * Test driver for LocateService. Three click handlers each ask it to switch to one test scene
 * controller, passing a shared TestParam and logging whether the switch succeeded. Update logs
 * every frame in which a switch is running.
 */
using UnityEngine;
using GameKit;

public class TestLocateService : MonoBehaviour {
	TestParam param;
	// Use this for initialization
	void Start () {
		param = new TestParam();
	}
	
	// Update is called once per frame
	void Update () {
		var service = ServiceUtil.Service<LocateService>();
		if (service.isSwitching) {
			Debug.Log("isSwitching");
		}
	}

	/// <summary>
	/// Only this handler bumps the counter, once per click, even when a running switch makes
	/// SwitchController ignore the request.
	/// </summary>
	public void onClick1(){
		param.countup();
		var service = ServiceUtil.Service<LocateService>();
		service.SwitchController("TestScene1Controller", param, (_isComplete)=>{
			if (_isComplete) {
				Debug.Log("TestScene1Controller : switching success");
			}else{
				Debug.Log("TestScene1Controller : switching false");
			}
		});
	}
	public void onClick2(){
		var service = ServiceUtil.Service<LocateService>();
		service.SwitchController("TestScene2Controller", param, (_isComplete)=>{
			if (_isComplete) {
				Debug.Log("TestScene2Controller : switching success");
			}else{
				Debug.Log("TestScene2Controller : switching false");
			}
		});
	}
	public void onClick3(){
		var service = ServiceUtil.Service<LocateService>();
		service.SwitchController("TestScene3Controller", param, (_isComplete)=>{
			if (_isComplete) {
				Debug.Log("TestScene3Controller : switching success");
			}else{
				Debug.Log("TestScene3Controller : switching false");
			}
		});
	}
	
}
