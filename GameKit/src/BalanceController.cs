/*
 * Makes a platform sink under a player who lands on it from above, down to a floor set by the
 * object's "height" property times the map tile size. Update reads that floor once the battle
 * leaves Prepare. Until then minHeight stays float.MinValue, so there is no lower limit. On each
 * landing, the platform and the player move down by one step. Other active objects in the same
 * ObjectProperty type group move up by that step.
 */
using UnityEngine;
using Map2D;

public class BalanceController : MonoBehaviour
{
    bool mInitialized;

    private float minHeight = float.MinValue;
    private float velocity = 6f;

    void Update()
    {
        if (!mInitialized && BattleController.Instance.State != BattleController.StateType.Prepare)
        {
            mInitialized = true;

            // get this object's default dictionary values
            ObjectProperty property = GetComponent<ObjectProperty>();
            if (property != null && property.Dictionary.ContainsKey("height"))
            {
                // Invariant culture parses "1.5" the same on every device locale; for example,
                // height 2 with tileSize 0.5 puts the floor 1 unit below the start.
                float height = float.Parse(property.Dictionary["height"], System.Globalization.CultureInfo.InvariantCulture) * property.Parent.tileSize;
                minHeight = transform.position.y - height;
            }
        }
    }

    /// <summary>
    /// This runs only when contact begins, so each landing moves the platform a single step.
    /// </summary>
    void OnCollisionEnter2D(Collision2D col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if (col.gameObject.transform.position.y > transform.position.y)
            {
                // The step is velocity times frame delta, about 0.096 units at 6 × 0.016, clamped
                // so the platform never goes below minHeight.
                float newHeight = transform.position.y - Time.deltaTime * velocity;
                if (newHeight < minHeight)
                {
                    newHeight = minHeight;
                }
                // At the floor deltaHeight is zero, so nothing moves, but the sound still plays.
                float deltaHeight = transform.position.y - newHeight;

                ObjectProperty objectProperty = GetComponent<ObjectProperty>();
                if (objectProperty != null && !string.IsNullOrEmpty(objectProperty.type))
                {
                    foreach (GameObject g in objectProperty.Parent.GroupObjects[objectProperty.type])
                    {
                        // Null entries, this object itself and inactive objects are skipped.
                        if (g != null
                            && g != gameObject
                            && g.activeInHierarchy)
                        {
                            g.transform.localPosition += new Vector3(0f, deltaHeight, 0f);
                        }
                    }
                }

                transform.localPosition -= new Vector3(0f, deltaHeight, 0f);
                col.transform.localPosition -= new Vector3(0f, deltaHeight, 0f);
                
                SoundFXManager.Play("Balance");
            }
        }
    }
}
