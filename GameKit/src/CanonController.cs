/*
 * Fires projectiles from a child transform named ShotLaunchPosition on a timer that reschedules
 * itself. Start caches the launch point and animator and fires the first shot. Each Shot call
 * spawns an effect and a shot under the parent, sends the shot left, schedules the next call and
 * then advances the prefab and interval indices.
 */
using UnityEngine;
using GameKit;

public class CanonController : MonoBehaviour
{
    [SerializeField]
    private GameObject[] shotPrefabs;
    [SerializeField]
    private GameObject shotEffectPrefab;
    int mShotIterator;
    int mIntervalIterator;

    /// <summary>
    /// Delays between consecutive shots, used in a cycle: 1.5 s, 1.5 s, 3.0 s, then repeating.
    /// </summary>
    float[] mIntervals = new float[]{1.5f, 1.5f, 3.0f};
    
    Animator mAnimator;
    Transform mShotLaunchPosition;
    void Start()
    {
        mShotLaunchPosition = transform.FindChild("ShotLaunchPosition");
        
        mAnimator = GetComponentInChildren<Animator>();
        Shot();        
    }

    private void Shot() {
        if (mAnimator != null) {
            // create shot effect
            GameObject effect = GameObjectUtil.CreateGameObject(shotEffectPrefab, transform.parent.gameObject);
            effect.transform.position = mShotLaunchPosition.position;

            // create shot object
            GameObject shot = GameObjectUtil.CreateGameObject(shotPrefabs[mShotIterator], transform.parent.gameObject);
            shot.transform.position = mShotLaunchPosition.position;
            shot.rigidbody2D.velocity = new Vector2(-5.0f, 0);
            
            SoundFXManager.Play("Bom", this.transform.position);
            // The next call is scheduled before the indices advance, so it uses the current
            // interval. With no animator the whole body is skipped, no shot fires and the chain
            // stops.
            Invoke("Shot", mIntervals[mIntervalIterator]);

            mAnimator.SetTrigger("shot");
            // Both indices wrap on their own, so prefabs and intervals cycle at their own lengths.
            mShotIterator ++;
            if(mShotIterator >= shotPrefabs.Length){
                mShotIterator = 0;
            }
            mIntervalIterator++;
            if(mIntervalIterator >= mIntervals.Length){
                mIntervalIterator = 0;
            }
        }
    }
}
