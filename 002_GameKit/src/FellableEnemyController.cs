using UnityEngine;

public class FellableEnemyController : MonoBehaviour {
    public static bool Hit(Collider2D col)
    {
        if (col.gameObject.layer == LayerMask.NameToLayer("Enemy"))
        {
            GameObject headObj = col.gameObject;
            while (true)
            {
                GameObject parentObj = headObj.transform.parent.gameObject;
                if (parentObj.layer == LayerMask.NameToLayer("Enemy"))
                {
                    headObj = parentObj;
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
