/*
 * Shows the pause view with game time stopped. Resume restores normal time, tells the battle it is
 * unpaused and hides the view.
 */
using UnityEngine;

public class PauseView : MonoBehaviour
{
    public static PauseView Find(Transform uiRoot)
    {
        return uiRoot.Find("View/Pause").GetComponent<PauseView>();
    }

    /// <summary>Time stands still while the view is shown.</summary>
    void OnEnable()
    {
        Time.timeScale = 0f;
    }

    public void OnTapResume()
    {
        Time.timeScale = 1f;
        BattleController.Instance.Unpause();
        gameObject.SetActive(false);
    }
}
