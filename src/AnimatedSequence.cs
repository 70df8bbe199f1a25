/*
 * Swaps the target sprite on a timer: Start schedules SwitchState, which advances state, shows
 * sprites[sequence[state]], plays a blip and reschedules itself until the last sequence entry is
 * shown.
 */
using UnityEngine;

public class AnimatedSequence : MonoBehaviour
{
    public SpriteRenderer target;

    public Sprite[] sprites;
    public int[] sequence;

    int state;

    public float invokeDelay;

    void Start()
    {
        Invoke("SwitchState", invokeDelay);
    }

    public void SwitchState()
    {
        state++;
        target.sprite = sprites[sequence[state]];

        AudioManager.Singleton.Play("Gameboy_Startup_Blip", Vector3.zero, 1f, 0.4f);

        if (state < sequence.Length - 1)
            Invoke("SwitchState", invokeDelay);
    }
}
