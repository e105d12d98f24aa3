/*
 * Breaks objects that touch it by trigger or by collision, but only when isAvailable is set and
 * the object's layer is in a mask built in Awake.
 */
using UnityEngine;

public class BlockBreakerController : MonoBehaviour
{
    public bool BreakCarryObject;
    public bool isAvailable = true;

    private int targetLayer;

    void Awake()
    {
        // The mask holds breakable blocks, plus carry objects when BreakCarryObject is set. It is
        // built only in Awake, so changing the flag later has no effect.
        targetLayer = 1 << LayerMask.NameToLayer("BreakableBlock");
        if (BreakCarryObject)
        {
            targetLayer |= 1 << LayerMask.NameToLayer("CarryObject");
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (isAvailable
            && (1 << col.gameObject.layer & targetLayer) != 0)
        {
            DestroyObject(col.gameObject);
        }
    }

    void OnCollisionEnter2D(Collision2D col)
    {
        OnTriggerEnter2D(col.collider);
    }

    private void DestroyObject(GameObject obj)
    {
        SoundFXManager.Play("Break");

        // Objects with a DestroyAnimation run it; any other object is destroyed at once.
        DestroyAnimation destroyAnimation = obj.GetComponent<DestroyAnimation>();
        if (destroyAnimation != null)
        {
            destroyAnimation.Destroy();
        }
        else
        {
            Destroy(obj);
        }
    }
}
