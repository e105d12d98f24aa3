/*
 * Base for the scene controllers that LocateService switches between. Awake first makes the
 * Services object if needed. In the main scene it hides uiRoot and leaves the lifecycle hooks to
 * LocateService. Elsewhere, Load waits for GameData and then calls OnLSWillResume, whose
 * completion calls OnLSResume. Home, Escape or Menu key presses call OnPushBack.
 */
namespace GameKit {
using UnityEngine;
using System.Collections;

public abstract class Controller : MonoBehaviour {
	[SerializeField] public UIRoot uiRoot;
	[SerializeField] private GameObject servicesPrefab;
	
	abstract public void OnLSWillResume(object parameterObject, System.Action<bool> completion);
	abstract public void OnLSResume();
	abstract public void OnLSStop();
	abstract public void OnLSDestroy();
	
	protected void Awake ()
	{
		CreateServices();
		
		// メインシーンかどうかをチェックする
		LocateService locateService = ServiceUtil.Service<LocateService>();
		if(locateService != null && locateService.IsMainScene())
		{
			if (uiRoot != null) {
				uiRoot.gameObject.SetActive(false);
			}
		}
		else
		{
			StartCoroutine("Load");
		}
	}
	IEnumerator Load ()
	{
		// ゲームデータのロードを待つ
		while(!GameData.Data.Instance.IsLoaded)
		{
			yield return null;
		}
		OnLSWillResume(null, (result)=>{
			OnLSResume();
		});
	}
	private void Unload ()
	{
		OnLSStop();
		OnLSDestroy();
	}
	
	private void CreateServices ()
	{
		// Servicesオブジェクトは各コントローラーの親階層にあるはずだが、無ければ生成する
		if (servicesPrefab == null || transform.root.Find("/Services") != null) {
			return;
		}
		
		GameObject obj = (GameObject)Instantiate(servicesPrefab);
		// Instantiate appends (Clone) to the name, so renaming restores the plain name Services
		// that the check above looks for.
		obj.name = "Services";
	}
	
	protected void Update (){
		if (IsTapSystemMenu()) {
			OnPushBack();
		}
	}
	private bool IsTapSystemMenu ()
	{
		return Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Menu);
	}
	
	virtual public void OnPushBack (){
		// 押された時に行う処理
	}
	
	public void Restart() {
		Unload();
		StartCoroutine("Load");
	}
}
}
