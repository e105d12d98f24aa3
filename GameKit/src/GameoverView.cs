/*
 * Game over screen. Find locates it at View/Gameover under the UI root, and disabling it reverses
 * UIDisable on its object.
 */
using UnityEngine;

public class GameoverView : MonoBehaviour
{
    public static GameoverView Find(Transform uiRoot)
    {
        return uiRoot.Find("View/Gameover").GetComponent<GameoverView>();
    }
    
    void OnDisable()
    {
        UIDisable.EnableUI(gameObject);
    }
}
