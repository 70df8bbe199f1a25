/*
 * Turns computer-keyboard input into piano key presses and releases, checked once per frame. The
 * twelve keys Q to P plus the two bracket keys drive whiteKeys slots 0 to 11 and are read through
 * the Input System. The number-row keys 2, 3, 5, 6, 7, 9, 0 and Equals drive blackKeys slots 0 to
 * 7 and are read through the legacy Input class. Each event looks for a PianoKey under the slot
 * first. If there is none, it uses the key carried by a pickup attached to the slot's LockSpot. If
 * neither exists, nothing happens.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class PianoKeyParent : MonoBehaviour 
{
    /// <summary>
    /// Slot order decides which keyboard key plays which slot: index 0 is Q and index 11 is the
    /// right bracket. Fewer than 12 entries throws IndexOutOfRangeException when a higher key is
    /// used.
    /// </summary>
    public GameObject[] whiteKeys;
    /// <summary>
    /// Index 0 is Alpha2 and index 7 is Equals. Fewer than 8 entries throws
    /// IndexOutOfRangeException for the later keys.
    /// </summary>
    public GameObject[] blackKeys; 
    private void PressWhiteKey(int i)
    {
        // GetComponentInChildren also checks the slot object itself, so a PianoKey on the slot or
        // on any active child is found before the LockSpot fallback.
        PianoKey pianoKey = whiteKeys[i].GetComponentInChildren<PianoKey>();

        if (pianoKey != null)
        {
            pianoKey.PressViaLetters();
        }
        else
        {
            // Fallback for a slot with no key of its own: a key carried by a pickup locked into
            // this slot gets the press. An empty LockSpot, or a slot without one, is ignored.
            LockSpot lockSpot = whiteKeys[i].GetComponent<LockSpot>();

            if (lockSpot != null && lockSpot.attachedPickup != null)
            {
                PianoKey pianoKeyPickup = lockSpot.attachedPickup.GetComponentInChildren<PianoKey>();

                if (pianoKeyPickup != null)
                {
                    pianoKeyPickup.PressViaLetters();
                }
            }
        }
    }

    private void ReleaseWhiteKey(int i)
    {
        // The lookup runs again at release time, so the release goes to whatever key the slot
        // holds now, not necessarily the one that got the press.
        PianoKey pianoKey = whiteKeys[i].GetComponentInChildren<PianoKey>();

        if (pianoKey != null)
        {
            pianoKey.ReleaseViaLetters();
        }
        else
        {
            LockSpot lockSpot = whiteKeys[i].GetComponent<LockSpot>();

            if (lockSpot != null && lockSpot.attachedPickup != null)
            {
                PianoKey pianoKeyPickup = lockSpot.attachedPickup.GetComponentInChildren<PianoKey>();

                if (pianoKeyPickup != null)
                {
                    pianoKeyPickup.ReleaseViaLetters();
                }
            }
        }
    }

    private void PressBlackKey(int i)
    {
        // The same two-step lookup as the white keys, applied to the blackKeys array.
        PianoKey pianoKey = blackKeys[i].GetComponentInChildren<PianoKey>();

        if (pianoKey != null)
        {
            pianoKey.PressViaLetters();
        }
        else
        {
            LockSpot lockSpot = blackKeys[i].GetComponent<LockSpot>();

            if (lockSpot != null && lockSpot.attachedPickup != null)
            {
                PianoKey pianoKeyPickup = lockSpot.attachedPickup.GetComponentInChildren<PianoKey>();

                if (pianoKeyPickup != null)
                {
                    pianoKeyPickup.PressViaLetters();
                }
            }
        }
    }

    private void ReleaseBlackKey(int i)
    {
        PianoKey pianoKey = blackKeys[i].GetComponentInChildren<PianoKey>();

        if (pianoKey != null)
        {
            pianoKey.ReleaseViaLetters();
        }
        else
        {
            LockSpot lockSpot = blackKeys[i].GetComponent<LockSpot>();

            if (lockSpot != null && lockSpot.attachedPickup != null)
            {
                PianoKey pianoKeyPickup = lockSpot.attachedPickup.GetComponentInChildren<PianoKey>();

                if (pianoKeyPickup != null)
                {
                    pianoKeyPickup.ReleaseViaLetters();
                }
            }
        }
    }

    private void Update()
    {
        // White keys are handled before black keys, so in a frame where keys from both rows
        // change, white key events fire first.
        UpdateWhiteKeys();
        UpdateBlackKeys();
    }

    private void UpdateBlackKeys()
    {
        // A press and a release of the same key in one frame run both, the press first.
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            PressBlackKey(0);
        }
        if (Input.GetKeyUp(KeyCode.Alpha2))
        {
            ReleaseBlackKey(0);
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            PressBlackKey(1);
        }
        if (Input.GetKeyUp(KeyCode.Alpha3))
        {
            ReleaseBlackKey(1);
        }

        // Alpha4 has no mapping, so the key after 3 is 5, which drives blackKeys[2]; Alpha8 is
        // skipped the same way before 9.
        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            PressBlackKey(2);
        }
        if (Input.GetKeyUp(KeyCode.Alpha5))
        {
            ReleaseBlackKey(2);
        }

        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            PressBlackKey(3);
        }
        if (Input.GetKeyUp(KeyCode.Alpha6))
        {
            ReleaseBlackKey(3);
        }

        if (Input.GetKeyDown(KeyCode.Alpha7))
        {
            PressBlackKey(4);
        }
        if (Input.GetKeyUp(KeyCode.Alpha7))
        {
            ReleaseBlackKey(4);
        }

        if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            PressBlackKey(5);
        }
        if (Input.GetKeyUp(KeyCode.Alpha9))
        {
            ReleaseBlackKey(5);
        }

        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            PressBlackKey(6);
        }
        if (Input.GetKeyUp(KeyCode.Alpha0))
        {
            ReleaseBlackKey(6);
        }

        // Equals is the eighth mapped key in this row and fills the last slot, index 7.
        if (Input.GetKeyDown(KeyCode.Equals))
        {
            PressBlackKey(7);
        }
        if (Input.GetKeyUp(KeyCode.Equals))
        {
            ReleaseBlackKey(7);
        }
    }

    private void UpdateWhiteKeys()
    {
        // Keyboard.current is the Input System's active keyboard device; every white key check
        // below reads from it.
        var keyboard = Keyboard.current;

        // wasPressedThisFrame is true only in the frame the key goes down, so holding Q sends one
        // press, and the matching release comes in the frame it goes up.
        if (keyboard.qKey.wasPressedThisFrame)
        {
            PressWhiteKey(0);
        }
        if (keyboard.qKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(0);
        }

        if (keyboard.wKey.wasPressedThisFrame)
        {
            PressWhiteKey(1);
        }
        if (keyboard.wKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(1);
        }

        if (keyboard.eKey.wasPressedThisFrame)
        {
            PressWhiteKey(2);
        }
        if (keyboard.eKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(2);
        }

        if (keyboard.rKey.wasPressedThisFrame)
        {
            PressWhiteKey(3);
        }
        if (keyboard.rKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(3);
        }

        if (keyboard.tKey.wasPressedThisFrame)
        {
            PressWhiteKey(4);
        }
        if (keyboard.tKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(4);
        }

        if (keyboard.yKey.wasPressedThisFrame)
        {
            PressWhiteKey(5);
        }
        if (keyboard.yKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(5);
        }

        if (keyboard.uKey.wasPressedThisFrame)
        {
            PressWhiteKey(6);
        }
        if (keyboard.uKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(6);
        }

        if (keyboard.iKey.wasPressedThisFrame)
        {
            PressWhiteKey(7);
        }
        if (keyboard.iKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(7);
        }

        if (keyboard.oKey.wasPressedThisFrame)
        {
            PressWhiteKey(8);
        }
        if (keyboard.oKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(8);
        }

        if (keyboard.pKey.wasPressedThisFrame)
        {
            PressWhiteKey(9);
        }
        if (keyboard.pKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(9);
        }

        // The bracket keys continue the row past P to reach slots 10 and 11.
        if (keyboard.leftBracketKey.wasPressedThisFrame)
        {
            PressWhiteKey(10);
        }
        if (keyboard.leftBracketKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(10);
        }

        if (keyboard.rightBracketKey.wasPressedThisFrame)
        {
            PressWhiteKey(11);
        }
        if (keyboard.rightBracketKey.wasReleasedThisFrame)
        {
            ReleaseWhiteKey(11);
        }
    }

}
