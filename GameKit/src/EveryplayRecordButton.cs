/*
 * Record button that hides itself where Everyplay recording is unsupported. It stops any recording
 * once the music is no longer playing, and it is disabled and drawn grey while recording is
 * active.
 */
using UnityEngine;

public class EveryplayRecordButton : MonoBehaviour
{
    private UIButtonAnimation mUIButtonAnimation;
    
    void Awake()
    {
        mUIButtonAnimation = GetComponent<UIButtonAnimation>();
        if(!EveryplayUtil.IsRecordingSupported())
        {
            gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {
        mUIButtonAnimation.disabledColor = Color.gray;
    }

    void Update()
    {
        if ( !MusicManager.IsPlaying() && Everyplay.IsRecording() )
        {
            Everyplay.StopRecording();
        }
        mUIButtonAnimation.isEnabled = !Everyplay.IsRecording();
    }
    
}
