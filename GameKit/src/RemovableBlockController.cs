/*
 * Removes a block once a linked switch is on. The first Update after Prepare collects every
 * SwitchController in the block's ObjectProperty group. After that, each frame scans the active
 * switches, and the first one found on removes the block, through DestroyAnimation when it has
 * one.
 */
using UnityEngine;
using System.Collections.Generic;
using Map2D;

public class RemovableBlockController : MonoBehaviour {
    bool mInitialized;
    public bool isMoving;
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
            }
        }

        if (!isMoving)
        {
            foreach (SwitchController obj in connectingObjects)
            {
                // Destroyed or inactive switches are skipped.
                if (obj != null && obj.gameObject != null && obj.gameObject.activeInHierarchy)
                {
                    if (obj.isOn)
                    {
					    DestroyAnimation destroy = GetComponent<DestroyAnimation>();
					    if (destroy != null)
					    {
						    destroy.Destroy();
					    }
					    else
					    {
						    Destroy(this.gameObject);
					    }
                        // isMoving latches, so removal is requested only once even if the object
                        // lasts into later frames.
                        isMoving = true;
                        break;
                    }
                }
            }
        }
    }
}
