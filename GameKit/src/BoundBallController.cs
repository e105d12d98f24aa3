/*
 * A bounce pad for bodies falling onto it. A falling body that enters the trigger starts the Bound
 * animation and is held as the target for 0.05 s. FixedUpdate then sets its vertical speed, 41 for
 * a player while mouse button 0 is held and 11.7 otherwise, and clears the target.
 */
using UnityEngine;

public class BoundBallController : MonoBehaviour
{
    private GameObject mTarget;
    private float mDelay;

    void OnTriggerEnter2D(Collider2D col)
    {
        // A new target is taken only when there is none or the current one is inactive, so only
        // one body is launched at a time.
        if (mTarget == null || !mTarget.activeInHierarchy)
        {
            if (col.rigidbody2D != null)
            {
                // Only bodies moving downward count, so one rising through the trigger is ignored.
                if (col.rigidbody2D.velocity.y < 0f)
                {
                    GetComponent<Animator>().SetTrigger("Bound");
                    mTarget = col.gameObject;
                    mDelay = 0.05f; // make animation

                    SoundFXManager.Play("BoundBall");
                }
            }
        }
    }

    void FixedUpdate()
    {
        mDelay -= Time.fixedDeltaTime;
        if( mDelay <= 0f && mTarget != null && mTarget.activeInHierarchy)
        {
            if (mTarget.layer == LayerMask.NameToLayer("Player")
                && Input.GetMouseButton(0)
                )
            {
                // Only the y velocity is replaced; the horizontal speed is kept.
                mTarget.rigidbody2D.velocity = new Vector2(mTarget.rigidbody2D.velocity.x, 41f);
            }
            else
            {
                mTarget.rigidbody2D.velocity = new Vector2(mTarget.rigidbody2D.velocity.x, 11.7f); // it launch with same power from normal height
            }
            mTarget = null;
        }
    }
}
