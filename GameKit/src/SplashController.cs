using GameKit;

/// <summary>
/// The splash: it shows its UI, uncovers the screen and after a moment moves on to the title.
/// </summary>
public class SplashController : Controller
{
	private const float ShowTime = 2f;

	public override void OnLSWillResume(object parameterObject, System.Action<bool> completion)
	{
		completion(true);
	}

	public override void OnLSResume()
	{
		uiRoot.gameObject.SetActive(true);
		Wipe.WipeOut();
		Invoke("ShowTitle", ShowTime);
	}

	private void ShowTitle()
	{
		ServiceUtil.Service<LocateService>().SwitchController("TitleController", null, (_result) => {
		});
	}

	public override void OnLSStop()
	{
		uiRoot.gameObject.SetActive(false);
	}

	public override void OnLSDestroy()
	{
	}
}
