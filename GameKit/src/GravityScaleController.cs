/*
 * Applies an optional gravityScale map property to this object's rigidbody once the battle has
 * left its Prepare state. A non-zero value makes the object's collider solid and enables a child
 * Basement collider, if there is one. A zero or missing value leaves everything unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using Map2D;

public class GravityScaleController : MonoBehaviour
{
    bool mInitialized;

    // Update is called once per frame
    void Update()
    {
        // initialize
        if (!mInitialized && BattleController.Instance.State != BattleController.StateType.Prepare)
        {
            // Set before the properties are read, so the work runs once even when the property is
            // absent.
            mInitialized = true;
            ObjectProperty properties = GetComponent<ObjectProperty>();
            if (properties != null && properties.Dictionary.ContainsKey("gravityScale"))
            {
                // Parsed with invariant culture, so "0.5" reads the same whatever the device
                // locale.
                float gravityScale = float.Parse(properties.Dictionary["gravityScale"], System.Globalization.CultureInfo.InvariantCulture);
                if (gravityScale != 0)
                {
                    rigidbody2D.gravityScale = gravityScale;
                    GetComponent<Collider2D>().isTrigger = false;
                    Transform basement = transform.Find("Basement");
                    if (basement != null)
                    {
                        basement.GetComponent<Collider2D>().enabled = true;
                    }
                }
            }
        }
    }
}
