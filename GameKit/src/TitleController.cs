using GameKit;

/// <summary>
/// The title: it shows its UI and uncovers the screen, and its start button starts the battle at its stage.
/// </summary>
public class TitleController : Controller
{
	private int stage = 1;

	public override void OnLSWillResume(object parameterObject, System.Action<bool> completion)
	{
		if (parameterObject != null)
		{
			stage = ((Parameter)parameterObject).stage;
		}
		completion(true);
	}

	public override void OnLSResume()
	{
		uiRoot.gameObject.SetActive(true);
		Wipe.WipeOut();
	}

	public override void OnLSStop()
	{
		uiRoot.gameObject.SetActive(false);
	}

	public override void OnLSDestroy()
	{
	}

	public void OnTapStart()
	{
		ServiceUtil.Service<LocateService>().SwitchController("BattleController", new Parameter(stage), (_result) => {
		});
	}
}
