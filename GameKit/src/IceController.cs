/*
 * Shrinks an ice block while the player touches it and hands it to DestroyAnimation after
 * ridingTimeLimit seconds of contact. Each frame of player contact adds deltaTime to a running
 * total that is never reset.
 */
using UnityEngine;

public class IceController : MonoBehaviour {
    float mRidingTimeCount;
    [SerializeField]
    float ridingTimeLimit = 1.0f;
    [SerializeField]
    float endScale = 0.5f;
	void OnCollisionEnter2D(Collision2D col) {
        if (col.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            reduce();
        }
	}
    void OnCollisionStay2D(Collision2D col)
    {
        OnCollisionEnter2D(col);
    }
    void reduce()
    {
        // The sound plays only on the first contact frame, since the total never returns to zero.
        if (mRidingTimeCount == 0)
        {
            SoundFXManager.Play("Ice");
        }
        mRidingTimeCount += Time.deltaTime;
        if (mRidingTimeCount < ridingTimeLimit)
        {
            // With the defaults, 0.5 s of contact gives Lerp(1, 0.5, 0.5) = 0.75 scale.
            transform.localScale = Vector3.one * Mathf.Lerp(1.0f, endScale, mRidingTimeCount / ridingTimeLimit);
        }
        else
        {
            DestroyAnimation destroy = GetComponent<DestroyAnimation>();
            if (destroy != null)
            {
                destroy.Destroy();
            }
        }
    }
}
