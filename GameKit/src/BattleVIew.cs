/*
 * Result panel that plays its appear animation and shows ad icons while open. Its retry, home and
 * next buttons first apply UIDisable to the view, then pass the request to BattleController, then
 * hide the icons. Video taps are throttled separately.
 */
using UnityEngine;
using IMobileSdkAdsUnityPlugin;

public class BattleVIew : MonoBehaviour
{
    private const float UntapVideoTime = 2f;

    [SerializeField]
    private Animator animator;

    private float mTappedViedTime = 0;

    void OnEnable()
    {
        if (animator != null)
        {
            UIPanel panel = GetComponent<UIPanel>();
            // Alpha is set near zero before the appear animation restarts from time 0.
            panel.alpha = 0.01f;
            animator.Play("appear", 0, 0f);
        }
        IMobile.ShowIcons(IMobileSdkAdsUnityPlugin.AdAlignPosition.AD_ALIGN_POSITION_CENTER, IMobileSdkAdsUnityPlugin.AdValignPosition.AD_VALIGN_POSITION_BOTTOM);
    }

    public void OnTapRetry()
    {
        UIDisable.DisableUI(gameObject);
        BattleController.Instance.RequestRetry();
        IMobile.HideIcons();
    }

    public void OnTapHome()
    {
        UIDisable.DisableUI(gameObject);
        BattleController.Instance.RequestHome();
        IMobile.HideIcons();
    }

    public void OnTapNext()
    {
        UIDisable.DisableUI(gameObject);
        BattleController.Instance.RequestNext();
        IMobile.HideIcons();
    }

    public void OnTapVideo()
    {
        // After one video request, further taps are ignored for 2 seconds; Update counts that time
        // down.
        if (mTappedViedTime <= 0f)
        {
            mTappedViedTime = UntapVideoTime;
            BattleController.Instance.RequestPostVideo();
        }
    }

    void Update()
    {
        if(mTappedViedTime > 0f)
        {
            mTappedViedTime -= Time.deltaTime;
        }
    }

}
