/*
 * Removes the bullet once timeLimit seconds of physics time have passed, through its
 * DestroyAnimation if it has one. The removal call repeats every physics step after the limit
 * until the object is gone.
 */
using UnityEngine;

public class BulletController : MonoBehaviour
{
    private float mTimeCount;
    public float timeLimit = 10f;

    void FixedUpdate()
    {
        mTimeCount += Time.fixedDeltaTime;
        if (mTimeCount >= timeLimit )
        {
            DestroyAnimation destroyAnimation = GetComponent<DestroyAnimation>();
            if (destroyAnimation != null)
            {
                destroyAnimation.Destroy();
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
