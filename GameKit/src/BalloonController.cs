/*
 * Destroys the balloon once the carry time passed in through IncreaseCarryingTimeCount adds up to
 * 4 seconds.
 */
using UnityEngine;

public class BalloonController : MonoBehaviour
{
    private float timeLimit = 4f;

    public void IncreaseCarryingTimeCount(float dt)
    {
        timeLimit -= dt;
        if(timeLimit <= 0f)
        {
            Destroy(gameObject);
        }
    }
}
