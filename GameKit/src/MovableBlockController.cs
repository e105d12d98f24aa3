/*
 * Moves a block's Sprite child back and forth once a linked switch is on. On the first Update
 * after Prepare, it collects every SwitchController in its ObjectProperty group and reads the
 * width, height and time properties. Until it starts moving, each frame it checks the active
 * switches. The first one that is on starts an endless linear ping-pong tween.
 */
using UnityEngine;
using System.Collections.Generic;
using Map2D;

public class MovableBlockController : MonoBehaviour {
    bool mInitialized;
    public bool isMoving;
    float mWidth;
    float mHeight;
    float mTime = 1f;
    /// <summary>
    /// Filled once from the objects that share this block's group key.
    /// </summary>
    public List<SwitchController> connectingObjects = new List<SwitchController>();

	void Update () {
        // initialize
        if (!mInitialized && BattleController.Instance.State != BattleController.StateType.Prepare)
        {
            mInitialized = true;
            ObjectProperty properties = GetComponent<ObjectProperty>();
            if (properties != null)
            {
                foreach (GameObject obj in properties.Parent.GroupObjects[properties.type])
                {
                    SwitchController controller = obj.GetComponent<SwitchController>();
                    if (controller != null)
                    {
                        connectingObjects.Add(controller);
                    }
                }
                if (properties.Dictionary.ContainsKey("width"))
                {
                    // Property values are doubled to get the local target, so a width of 1.5 gives
                    // a target local X of 3.
                    mWidth = float.Parse(properties.Dictionary["width"], System.Globalization.CultureInfo.InvariantCulture) * 2;
                }
                if (properties.Dictionary.ContainsKey("height"))
                {
                    mHeight = float.Parse(properties.Dictionary["height"], System.Globalization.CultureInfo.InvariantCulture) * 2;
                }
                // Seconds for each leg of the ping-pong; it stays 1 when the property is missing.
                if (properties.Dictionary.ContainsKey("time"))
                {
                    mTime = float.Parse(properties.Dictionary["time"], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        // isMoving latches true, so the tween starts only once and later switch changes have no
        // effect.
        if (!isMoving)
        {
            foreach (SwitchController obj in connectingObjects)
            {
                // Destroyed or inactive switches are skipped.
                if (obj != null && obj.gameObject != null && obj.gameObject.activeInHierarchy)
                {
                    if (obj.isOn)
                    {
                        // Tweens the Sprite child's local position, not the block itself, between
                        // its current local position and (mWidth, mHeight).
                        iTween.MoveTo(transform.Find ("Sprite").gameObject, iTween.Hash(
                            "position", new Vector3(mWidth, mHeight, 0),
                            "islocal", true,
                            "time", mTime,
                            "looptype", "pingpong",
                            "easetype", iTween.EaseType.linear
                            ));
                        isMoving = true;
                        break;
                    }
                }
            }
        }
    }
}
