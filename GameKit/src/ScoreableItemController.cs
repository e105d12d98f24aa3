/*
 * Collects score and achievement items. Hit adds one score point or marks the item's achievement
 * id, plays a sound and removes the item. For any other tag it returns false and changes nothing.
 * PlayerController also calls Hit for Item-layer contacts.
 */
using UnityEngine;
using GameKit;

public class ScoreableItemController : MonoBehaviour
{
    public static bool Hit(Collider2D col)
    {
        switch (col.tag)
        {
            case "ScoreItem":
                /* takes points for items */
                BattleController.Instance.Score.AddScoreItem(1);
                SoundFXManager.Play("Score");
                break;
			case "AchievementItem":
				int id = col.GetComponent<AchievementItemController>().Id;
				BattleController.Instance.Score.SetAchievement(id, true);
				SoundFXManager.Play("Achievement");
				break;
			default:
                // Other tags return here, before the removal code below.
                return false;
        }
        DestroyAnimation destroy = col.gameObject.GetComponent<DestroyAnimation>();
        if (destroy != null)
        {
            destroy.Destroy();
        }
        else
        {
            Destroy(col.gameObject);
        }
        return true;
    }

	void OnTriggerEnter2D(Collider2D col) {
        Hit(col);
	}
	void OnCollisionEnter2D(Collision2D col)
	{
		OnTriggerEnter2D(col.collider);
	}
}
