/*
 * In-battle dashboard whose pause button forwards to BattleController.OnPushBack. When the
 * dashboard is disabled, it also deactivates the pause view found under uiRoot.
 */
using UnityEngine;

public class DashboardView : MonoBehaviour
{
    [SerializeField]
    private UIRoot uiRoot;

    public void OnTapPause()
    {
        BattleController.Instance.OnPushBack();
    }

    void OnDisable()
    {
        PauseView pauseView = PauseView.Find(uiRoot.transform);
        pauseView.gameObject.SetActive(false); // pause view is initially activated
    }
}
