/*
 * Swaps this achievement marker's sprite to the finished one when the score's achievement bitmask
 * has the bit for its id set. The check runs once, on the first Update after the battle leaves
 * Prepare, and takes the id from the object's ObjectProperty dictionary.
 */
using UnityEngine;
using Map2D;

public class AchievementItemController : MonoBehaviour
{
    [SerializeField]
    private Sprite finished;

    private bool mInitialized;

    public int Id { get; private set; }


    void Update()
    {
        if (!mInitialized && BattleController.Instance.State != BattleController.StateType.Prepare)
        {
            mInitialized = true;

            // get this object's default dictionary values
            ObjectProperty property = GetComponent<ObjectProperty>();
            Id = int.Parse(property.Dictionary["id"]);

            // if this achievement is complete, change sprite
            if (( BattleController.Instance.Score.GetAchievement() & (1 << Id) ) != 0)
            {
                // Example: with Id 2 the tested bit is 4, so mask 5 (binary 101) shows the
                // finished sprite and mask 3 does not.
                GetComponent<SpriteRenderer>().sprite = finished;
            }
        }
    }
}
