/*
 * Runs a key-and-lock sequence. On start, four keys pop in 0.3 s apart and the collected keys are
 * counted from saved flags. After initalDelay, Update slots one collected key into the lock every
 * keyPopInDelaySeconds. When those keys run out, the large lock opens if all four were collected,
 * and the set is hidden after a delay. Hiding raises a flag three seconds later that other code
 * reads through GetReadyToTransition. Timed steps go through Invoke by method name, so renaming
 * those methods breaks them.
 */
using UnityEngine;

public class Keys : MonoBehaviour
{

    public Animator[] keys;

    /// <summary>
    /// Stays -1 until Start counts the saved keys, giving 0 to 4.
    /// </summary>
    int keyCount = -1;
    int keyIndex;

    public float initalDelay;

    public float keyPopInDelaySeconds = 1.8f;
    float keyPopInDelayTracked = 0;

    public Color onKeyColour;
    public Color offKeyColour;

    bool showAnimation;

    public Animator largeLock;

    bool _readyToTransition;

    public void EnableAnimation()
    {

        showAnimation = true;

    }

    public void HideKeys()
    {

        DisableKey1();
        Invoke("DisableKey2", 0.3f);
        Invoke("DisableKey3", 0.6f);
        Invoke("DisableKey4", 0.9f);

        Invoke("MarkAsReadyToTransition", 3);

        largeLock.SetTrigger("FadeAway");

    }

    public bool GetReadyToTransition()
    {

        return _readyToTransition;

    }

    void MarkAsReadyToTransition()
    {

        _readyToTransition = true;

    }

    void EnableKey(int index)
    {

        keys[index].transform.parent.gameObject.SetActive(true);
        AudioManager.Singleton.Play("KeyJangle", Vector3.zero, 1, 1);

    }

    void DisableKey(int index)
    {

        // Keys below keyCount are the ones slotted into the lock, so they leave with the collected
        // exit animation. With keyCount 2, keys 0 and 1 get Exit_Collected and keys 2 and 3 get
        // Exit.
        if(index <= keyCount - 1)
        {

            keys[index].GetComponent<Animator>().SetTrigger("Exit_Collected");

        }
        else
        {

            keys[index].GetComponent<Animator>().SetTrigger("Exit");

        }

        AudioManager.Singleton.Play("KeyJangle", Vector3.zero, 1, 1);

    }

    void EnableKey1()
    {

        EnableKey(0);

    }
    
    void EnableKey2()
    {

        EnableKey(1);

    }

    void EnableKey3()
    {

        EnableKey(2);

    }

    void EnableKey4()
    {

        EnableKey(3);

    }

    void DisableKey1()
    {

        DisableKey(0);

    }

    void DisableKey2()
    {

        DisableKey(1);

    }

    void DisableKey3()
    {

        DisableKey(2);

    }

    void DisableKey4()
    {

        DisableKey(3);

    }

    public void Awake()
    {
      
        _readyToTransition = false;

    }

    public void Start()
    {

        EnableKey1();
        Invoke("EnableKey2", 0.3f);
        Invoke("EnableKey3", 0.6f);
        Invoke("EnableKey4", 0.9f);

        Invoke("EnableAnimation", initalDelay);
        showAnimation = false;
        keyPopInDelayTracked = 0;

        // Only the number of set flags is kept, so the first keyCount keys in the array are
        // unlocked, whichever keys were actually collected.
        keyCount = 0;

        if (SaveManager.keyGameboy == true)
        {

            keyCount++;

        }

        if (SaveManager.keyRobot == true)
        {

            keyCount++;

        }

        if (SaveManager.keyComputer == true)
        {

            keyCount++;

        }

        if (SaveManager.keyPhone == true)
        {

            keyCount++;

        }

    }

    void DisableSet()
    {

        HideKeys();

    }

    public void Update()
    {

        if(showAnimation == false)
        {

            return;

        }

        keyPopInDelayTracked += Time.deltaTime;

        // With keyCount 2 and a 1.8 s delay, keys 0 and 1 unlock at 1.8 s and 3.6 s. At 5.4 s the
        // count is reached and hiding is scheduled 2 s later.
        if(keyPopInDelayTracked > keyPopInDelaySeconds)
        {

            keyPopInDelayTracked = 0;

            if (keyIndex >= keyCount)
            {
                
                if (keyCount == 4)
                {
                
                    largeLock.SetTrigger("Open");
                    Invoke("DisableSet", 5);

                }
                else
                {
                    
                    // Disabled the keys after an amount of time.
                    Invoke("DisableSet", 2);

                }

                // Finished with the logic.
                showAnimation = false;

            }
            else
            {

                // Plays the unlock audio.
                AudioManager.Singleton.Play("CreditsKeyUnlock" + keyIndex.ToString(), Vector3.zero, 1, 1);

                // Shows the key being put into the keyhole.
                keys[keyIndex].SetTrigger("Unlock");

            }

            // Show the next key that the player has collected.
            keyIndex++;

        }

    }

}
