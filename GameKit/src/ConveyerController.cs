/*
 * Starts the child Arrow's Conveyer animation at a phase taken from world X, and reverses that
 * phase for belts moving right.
 */
using UnityEngine;
using GameKit;

public class ConveyerController : MonoBehaviour
{
    public float velocityX;

    void Start()
    {
        Transform arrow = transform.Find("Arrow");
        Animator anim = arrow.gameObject.GetComponent<Animator>();
        // The phase repeats every 9 units: x = 13.5 gives 4.5 / 9 = 0.5.
        float startNormalizeTime = transform.position.x % 9.0f / 9.0f;
        if (velocityX > 0)
        {
            startNormalizeTime = 1.0f - startNormalizeTime;
        }
        anim.Play("Conveyer", 0, startNormalizeTime);
    }
}
