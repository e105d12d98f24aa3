namespace GameKit {
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// このクラスは端的に言うと、各sceneのcontrollerの配置転換をするクラスです。
/// </summary>
public class LocateService : Service {
	[SerializeField] private List<string> controllerNameList;
	[SerializeField] private List<string> sceneNameList;
	private Dictionary<string, string> sceneNameDictionary = new Dictionary<string, string>();
	private Dictionary<string, GameObject> controllerDictionary = new Dictionary<string, GameObject>();
	public bool isSwitching { get; private set; }
	
	// 最初に起動されるコントローラー
	[SerializeField] private string firstController;
	[SerializeField] private string mainScene; // メインシーン
	private AsyncOperation operation;
	private object parameterObject; // 引き継ぎオブジェクト
	private System.Action<bool> switchingCompletion; // switch完了時に走るメソッド
	
	void Start () {
		// 起動時にシーン、コントローラーの
		// コントローラーインスタンスを空にして、辞書にコントローラー名とシーン名をセットする。
		foreach (string controllerName in controllerNameList) {
			controllerDictionary.Add(controllerName, null);
			// The two lists pair by index. A duplicate controller name makes Add throw, and
			// IndexOf returns only its first position.
			sceneNameDictionary.Add(controllerName, sceneNameList[controllerNameList.IndexOf(controllerName)]);
		}
		
		// メインシーンの場合
		if (IsMainScene()) {
			// cntではloadControllerの後に起動するメソッドを指定している
			SwitchController(firstController, null, (_isFirstSwitchingCompletion)=>{
				// シーン起動時、ロードが終了した時の処理
			});
		}
	}

	void Update () {
	
	}
	
	/// <summary>
	/// コントローラーをスイッチング
	/// </summary>
	/// <param name="controllerName">　スイッチするコントローラー名。　</param>
	/// <param name="param">　引継ぎ用のパラメータ。　</param>
	/// <param name="completion">　スイッチング結果を受け取る。　</param>
	public void SwitchController(string controllerName, object param, System.Action<bool> completion) {
		// A call made during a switch is dropped, and its completion is never called.
		if (isSwitching == false) {
			// パラメータ
			parameterObject = param;
			switchingCompletion = completion;
			// 処理を開始
			StartCoroutine("CoroutineEntry", controllerName);
		}
	}
	
	/// <summary>
	/// シーンはロードされているのか
	/// </summary>
	/// <returns><c>true</c> if this instance is loaded the specified controllerName; otherwise, <c>false</c>.</returns>
	/// <param name="controllerName">Controller name.</param>
	private bool isLoaded(string controllerName)
	{
		bool result = false;
		if(controllerDictionary[controllerName] != null){
			result = true;
		}
		return result;
	}
		
		
	/// <summary>
	/// Coroutines the entry.
	/// </summary>
	/// <returns>The entry.</returns>
	/// <param name="controllerName">Controller name.</param>
	IEnumerator CoroutineEntry (string controllerName) {
		// スイッチング開始
		beginSwitching();
		
		// ロード
		yield return StartCoroutine("loadController", controllerName);
		
		// 依存関係の構築・再チェック	
		// 起動前の準備
		willResumeController(controllerName,
			// 起動前の二度押し防止
			isWillResumeComplete => {
				// 起動前の準備処理終了時の処理
				if(isWillResumeComplete){
					// 他のコントローラーのストップ処理・非表示化
					stopOtherController(controllerName);
					// コントローラの起動
					resumeController(controllerName);
					// 他のコントローラーの開放
					destroyOtherController(controllerName);
				
					endSwitching(true, controllerName);
				}else{
					endSwitching(false, controllerName);
				}
			}
		);
	
	}
	private void initSwitchState()
	{
	}
	/// <summary>
	/// initSwitchState, change switching state
	/// スイッチング開始
	/// </summary>
	void beginSwitching()
	{
		isSwitching = true;
		initSwitchState();
	}
	/// <summary>
	/// initSwitchState, change switching state
	/// スイッチング終了
	/// </summary>
	void endSwitching(bool isSwitchingComplete, string controllerName)
	{
		// The switch has ended when the completion runs, so it may start another one.
		isSwitching = false;
		initSwitchState();
		switchingCompletion(isSwitchingComplete);
		
		if(!isSwitchingComplete){
			rollBackSwitch(controllerName);	
		}
	}
	/// <summary>
	/// 失敗時にコントローラーをロールバックする
	/// </summary>
	private void rollBackSwitch(string controllerName){
		// オブジェクトを取得して、非表示にする
		GameObject controllerObject = controllerDictionary[controllerName];
		controllerObject.SetActive(false);
	}

	/// <summary>
	/// Loads the controller.
	/// </summary>
	/// <returns>The controller.</returns>
	/// <param name="controllerName">Controller name.</param>
	IEnumerator loadController(string controllerName){
		// 既にロードされているかどうかをチェック
		if (!isLoaded(controllerName)) {
			string sceneName = sceneNameDictionary[controllerName];
			operation = Application.LoadLevelAdditiveAsync(sceneName);
			// ロードが終了しているか確認
			while(!operation.isDone) {
				yield return null;		
			}
			// Controllerがセットされているかをチェック
			while(GameObject.Find(controllerName) == null)  {
				yield return null;		
			}
			// controllerDictionaryにセットする
			GameObject controllerObject = GameObject.Find(controllerName);
			controllerDictionary[controllerName] = controllerObject;
		}
	}
	
	/// <summary>
	/// Wills the resume controller.
	/// </summary>
	/// <param name="controllerName">Controller name.</param>
	/// <param name="completeWillResume">Complete will resume.</param>
	void willResumeController(string controllerName, System.Action<bool> completeWillResume){

		if (isLoaded(controllerName)) {
			// オブジェクトを取得、アクティブにする
			GameObject nextControllerObject = controllerDictionary[controllerName];
			Controller controller = nextControllerObject.GetComponent<Controller>();
			nextControllerObject.SetActive(true);
			// 起動前の処理
			controller.OnLSWillResume(parameterObject, completeWillResume);
		}
	}
	
	/// <summary>
	/// コントローラーを起動
	/// </summary>
	/// <param name="controllerName">　起動するコントローラー名　</param>
	void resumeController(string controllerName){
		if (isLoaded(controllerName)) {
			GameObject nextControllerObject = controllerDictionary[controllerName];
			Controller nextController = nextControllerObject.GetComponent<Controller>();
			nextController.OnLSResume();
		}
	}
	
	/// <summary>
	/// 起動時以外のコントローラーを停止して、非表示
	/// </summary>
	/// <param name="controllerName">起動中のコントローラー名</param>
	void stopOtherController(string controllerName){
		foreach(KeyValuePair<string, GameObject> pair in controllerDictionary) {
			if (pair.Key.Equals(controllerName) == false && isLoaded(pair.Key)) {
				GameObject obj = pair.Value;
				// ストップ処理する、非表示にする
				Controller controller = obj.GetComponent<Controller>();
				controller.OnLSStop();
				obj.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// 起動時以外のコントローラーを削除する。
	/// </summary>
	/// <param name="controllerName">起動中のコントローラー名</param>
	void destroyOtherController(string controllerName){
		foreach(KeyValuePair<string, GameObject> pair in controllerDictionary) {
			if (pair.Key.Equals(controllerName) == false && isLoaded(pair.Key)) {
				GameObject obj = pair.Value;
				// コントローラーを削除
				Controller controller = obj.GetComponent<Controller>();
				controller.OnLSDestroy();
			}
		}
	}
	
	/// <summary>
	/// Determines whether this instance is main scene.
	/// Sceneから起動されたかどうか
	/// </summary>
	/// <returns><c>true</c> if this instance is main scene; otherwise, <c>false</c>.</returns>
	public bool IsMainScene () {
		return mainScene == Application.loadedLevelName;
	}
	

}
}
