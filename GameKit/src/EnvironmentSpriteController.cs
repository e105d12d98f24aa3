/*
 * Tints and swaps a sprite to match the stage environment once the battle leaves Prepare, and
 * again after each re-enable. The first pass stores the renderer's original sprite and color.
 * Later passes therefore multiply BackgroundColor onto the original color rather than an already
 * tinted one. "daytime" restores the original sprite.
 */
using UnityEngine;

public class EnvironmentSpriteController : MonoBehaviour
{
    [SerializeField]
    private Sprite eveningSprite;

    [SerializeField]
    private Sprite nightSprite;

    [SerializeField]
    private bool isBackground;

    private Sprite mDefaultSprite;
    private Color mDefaultColor;

    private bool mInitialized;

    void OnEnable()
    {
        mInitialized = false;
    }

    void Update()
    {
        if (!mInitialized && BattleController.Instance.State != BattleController.StateType.Prepare)
        {
            SpriteRenderer sprite = GetComponentInChildren<SpriteRenderer>();
            if(mDefaultSprite == null)
            {
                mDefaultSprite = sprite.sprite;
                mDefaultColor = sprite.color;
            }
            
            sprite.color = BattleController.Instance.BackgroundColor * mDefaultColor;

            switch(BattleController.Instance.Environment)
            {
            case "daytime":
                sprite.sprite = mDefaultSprite;
                break;

            case "night":
                sprite.sprite = nightSprite;
                break;

            case "evening":
                sprite.sprite = eveningSprite;
                break;

            // An unknown environment logs an error and pauses the editor; the color tint has
            // already been applied by then.
            default:
                Debug.LogError("wrong stage environment " + BattleController.Instance.Environment);
                Debug.Break();
                break;
            }
            mInitialized = true;
        }
    }
}
