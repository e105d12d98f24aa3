using UnityEngine;

public class PauseView : MonoBehaviour
{
    public static PauseView Find(Transform uiRoot)
    {
        return uiRoot.Find("View/Pause").GetComponent<PauseView>();
    }

    public void OnTapResume()
    {
        BattleController.Instance.Unpause();
        gameObject.SetActive(false);
    }
}
