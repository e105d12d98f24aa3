/*
 * Third test controller for LocateService. It accepts every switch without reading the parameter
 * and shows uiRoot on resume and hides it on stop. Its click handlers forward to TestLocateService
 * by object name.
 */
using UnityEngine;
using GameKit;

public class TestScene3Controller : Controller {
	[SerializeField] private UILabel countUpLable;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}
	
	/// <summary>
	/// Calling completion(true) synchronously lets LocateService stop the others, resume this one
	/// and end the switch within this same call.
	/// </summary>
	override public void OnLSWillResume (object parameterObject, System.Action<bool> completion) {
		completion(true);
	}
	
	override public void OnLSResume () {
		// uiRoot の表示
		uiRoot.gameObject.SetActive(true);
		
	}
	
	override public void OnLSStop () {
		// uiRoot を非表示
		uiRoot.gameObject.SetActive(false);
	}
	
	override public void OnLSDestroy () {
	}
	
	public void onClickScene1 () {
		var testLocateService = GameObject.Find("TestLocateService").GetComponent<TestLocateService>();
		testLocateService.onClick1();
	}
	
	public void onClickScene2 (){
		var testLocateService = GameObject.Find("TestLocateService").GetComponent<TestLocateService>();
		testLocateService.onClick2();
	}
	public void onClickScene3 (){
		var testLocateService = GameObject.Find("TestLocateService").GetComponent<TestLocateService>();
		testLocateService.onClick3();
	}
	
	
}
