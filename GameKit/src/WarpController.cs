/*
 * Teleports the player between paired warp points. After Prepare, each point takes another object
 * in its map group as its exit. When an approaching player who is not grown enters, the player is
 * moved to the exit with zero velocity. The exit's cooldown is set to one second so the player is
 * not sent straight back.
 */
using UnityEngine;
using Map2D;

public class WarpController : MonoBehaviour {
    GameObject mWarpOutPosition;
    float mFreezeTimeCount;
    [SerializeField]
    GameObject effectPrefab;
    bool mInitialized;

    // Update is called once per frame
    void Update()
    {
        // initialize
        if (!mInitialized && BattleController.Instance.State != BattleController.StateType.Prepare)
        {
            mInitialized = true;
            ObjectProperty properties = GetComponent<ObjectProperty>();
            if (properties != null)
            {
                foreach (GameObject obj in properties.Parent.GroupObjects[properties.type])
                {
                    // Only the first group member other than itself is used as the exit.
                    if (obj != gameObject)
                    {
                        mWarpOutPosition = obj;
                        break;
                    }
                }
            }
        }

        // The cooldown counts down every frame and may go negative; any value at or below zero
        // allows warping.
        mFreezeTimeCount -= Time.deltaTime;
    }
    void OnTriggerEnter2D(Collider2D col)
    {
        if (mFreezeTimeCount <= 0
            && PhysicsUtil.isApproaching(gameObject, col.gameObject)
            && mWarpOutPosition != null
            && mWarpOutPosition.activeInHierarchy
            && col.gameObject.layer == LayerMask.NameToLayer("Player")
            && !PlayerController.Instance.isGrowing()
            )
        {
            Vector3 pos = mWarpOutPosition.transform.position;
            col.gameObject.transform.position = pos;
            col.gameObject.rigidbody2D.velocity = Vector2.zero;

            WarpController warp = mWarpOutPosition.GetComponent<WarpController>();
            // Sound and effects play only when the exit is itself a warp point.
            if (warp != null)
            {
                warp.mFreezeTimeCount = 1;
                SoundFXManager.Play("Warp");
                GameKit.GameObjectUtil.CreateGameObject(effectPrefab, gameObject);
                GameKit.GameObjectUtil.CreateGameObject(effectPrefab, mWarpOutPosition);
            }
        }
    }
}
