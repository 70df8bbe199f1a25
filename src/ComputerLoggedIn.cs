/*
 * Starts each configured loop when enabled and stops it when disabled, using each entry's own fade
 * times.
 */
using UnityEngine;

public class ComputerLoggedIn : MonoBehaviour
{

    [System.Serializable]
    public class AudioLoop
    {
        public string loopName;
        /// <summary>
        /// The -1 defaults go to LoopingAudioManager unchanged; that manager decides what they
        /// mean.
        /// </summary>
        public float fadeInTime = -1f;
        public float fadeOutTime = -1f;
    }

    public AudioLoop[] audioLoopsToPlay;


    public void OnEnable()
    {
        for (int i = 0; i < audioLoopsToPlay.Length; ++i)
        {
            LoopingAudioManager.Singleton.EnableLoop(audioLoopsToPlay[i].loopName, audioLoopsToPlay[i].fadeInTime);
        }
    }

    void OnDisable()
    {
        for (int i = 0; i < audioLoopsToPlay.Length; ++i)
        {
            LoopingAudioManager.Singleton.DisableLoop(audioLoopsToPlay[i].loopName, audioLoopsToPlay[i].fadeOutTime);
        }
    }
}
