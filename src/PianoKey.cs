/*
 * Plays a note once per press and shows a pressed sprite, pressed either by mouse (Press) or by
 * letters (PressViaLetters and ReleaseViaLetters). Each path latches its own flag, and a sound
 * plays only when the other path is not already pressing. Update clears the mouse latch on release
 * and switches the layer by whether the parent pickup is attached to a lock spot.
 */
using UnityEngine;

public class PianoKey : MonoBehaviour
{
    public string noteSound;
    public Sprite idleSprite;
    public Sprite pressSprite;
    SpriteRenderer sr;
    bool pressed;

    public int worldButtonLayer;
    public int detachedLayer;

    public bool pressedViaLetters;

    public void Awake()
    {
        sr = GetComponentInParent<SpriteRenderer>();
    }

    public void Press()
    {
        // Presses are ignored while Update has put the key on the detached layer.
        if (gameObject.layer == detachedLayer) return;

        if (pressed) return;
        pressed = true;

        if(pressedViaLetters == false)
        {
            // With noteSound empty, the key plays the sound reference of the lock spot its parent
            // pickup is attached to.
            if (noteSound == "")
                AudioManager.Singleton.Play(GetComponentInParent<Pickup>().attachedLockSpot.soundReference, Vector3.zero);
            else
                AudioManager.Singleton.Play(noteSound, Vector3.zero);
        }
    }

    public void PressViaLetters()
    {
        if (gameObject.layer == detachedLayer) return;

        if (pressedViaLetters) return;
        pressedViaLetters = true;

        if (pressed == false)
        {
            if (noteSound == "")
                AudioManager.Singleton.Play(GetComponentInParent<Pickup>().attachedLockSpot.soundReference, Vector3.zero);
            else
                AudioManager.Singleton.Play(noteSound, Vector3.zero);
        }
    }

    public void ReleaseViaLetters()
    {
        pressedViaLetters = false;
    }

    private void Update()
    {
        Pickup pickup = GetComponentInParent<Pickup>();

        // A key with no parent Pickup stays on the world button layer.
        if(pickup != null && pickup.attachedLockSpot == null)
        {
            gameObject.layer = detachedLayer;
        }
        else                
            gameObject.layer = worldButtonLayer;

        if (!Input.GetMouseButton(0)) pressed = false;
        if (pressed || pressedViaLetters)
        {
            sr.sprite = pressSprite;
        }
        else
        {
            sr.sprite = idleSprite;
        }
    }
}
