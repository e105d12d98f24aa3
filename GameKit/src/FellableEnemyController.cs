/*
 * Removes enemies that touch this object. Hit climbs from the struck collider to the topmost
 * ancestor still on the Enemy layer and removes that whole object, through its DestroyAnimation
 * when it has one. Physical collisions are routed through the trigger handler.
 */
using UnityEngine;

public class FellableEnemyController : MonoBehaviour {
    public static bool Hit(Collider2D col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            GameObject headObj = col.gameObject;
            // Climbs while the parent is also on the Enemy layer, so hitting a child part removes
            // the whole enemy.
            while (true)
            {
                Transform parent = headObj.transform.parent;
                if (parent != null && parent.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                {
                    headObj = parent.gameObject;
                }
                else
                {
                    break;
                }
            }
            DestroyAnimation destroy = headObj.GetComponent<DestroyAnimation>();
            if (destroy != null)
            {
                destroy.Destroy();
            }
            else
            {
                Destroy(headObj);
            }
            // Returns true for any Enemy-layer collider and false for anything else.
            return true;
        }
        return false;
    }
	void OnTriggerEnter2D (Collider2D col) {
        Hit(col);
    }
    void OnCollisionEnter2D(Collision2D col)
    {
        OnTriggerEnter2D(col.collider);
    }
}
