/*
 * During the Play state, follows the player horizontally at an offset of eyeTargetOffset and
 * passes its position to the background camera every frame. It looks up the player in the root's
 * children on first need and snaps to it. After that it eases toward the player.
 */
using UnityEngine;

public class BattleCamera : MonoBehaviour
{
    private Transform mTarget;

    [SerializeField]
    private float eyeTargetOffset;

    [SerializeField]
    private BackgroundCameraController backgroundCamera;

    private void LateUpdate()
    {
        if (BattleController.Instance != null && BattleController.Instance.State == BattleController.StateType.Play)
        {
            if (mTarget == null)
            {
                PlayerController player = transform.root.GetComponentInChildren<PlayerController>();
                if(player != null)
                {
                    mTarget = player.transform;
                    transform.position = 
                        new Vector3(mTarget.position.x + eyeTargetOffset,
                                    transform.position.y,
                                    transform.position.z);
                }
            }
            else
            {
                // 1 - 0.05^dt makes the easing independent of frame rate: 95% of the gap closes
                // per second, about 4.7% at dt 0.016.
                transform.localPosition = 
                    new Vector3(
                        Mathf.Lerp(transform.localPosition.x, mTarget.position.x + eyeTargetOffset, 1f - Mathf.Pow(0.05f, Time.deltaTime)),
                        transform.localPosition.y,
                        transform.localPosition.z);
            }

            // This runs even while no player has been found yet.
            backgroundCamera.UpdateByBattleCamera(transform.position);
        }
    }
}
