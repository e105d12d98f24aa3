using GameKit;

/// <summary>
/// The splash: it shows its UI.
/// </summary>
public class SplashController : Controller
{
	public override void OnLSWillResume(object parameterObject, System.Action<bool> completion)
	{
		completion(true);
	}

	public override void OnLSResume()
	{
		uiRoot.gameObject.SetActive(true);
	}

	public override void OnLSStop()
	{
		uiRoot.gameObject.SetActive(false);
	}

	public override void OnLSDestroy()
	{
	}
}
