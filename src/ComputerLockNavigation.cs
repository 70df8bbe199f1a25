/*
 * Runs a four-button code lock. Keys move the selection around a 2x2 grid, and the confirm input
 * enters the selected cell, lighting one entry chip per press. When as many entries as correctCode
 * holds are made, they are compared. A match locks the puzzle, plays the unlock, and after 3
 * seconds asks the parent ComputerMonitor for the next level. A mismatch colours the chips wrong
 * and blocks entry for resetTime seconds before clearing. Update also recolours every button each
 * frame from completion, the wrong state, per-button cooldowns and the selection.
 */
using System.Collections.Generic;
using UnityEngine;

public class ComputerLockNavigation : MonoBehaviour
{
    /// <summary>
    /// Indexed as a 2x2 grid: 0 and 1 share a row, 2 and 3 the other; left/right toggle within a
    /// row and up/down move by 2.
    /// </summary>
    public SpriteRenderer[] buttons;

    public float buttonRefreshTime;

    public int resetTime;
    /// <summary>
    /// Per-button cooldown seconds, parallel to buttons; a press sets it to buttonRefreshTime and
    /// Update counts it down.
    /// </summary>
    private List<float> buttonRefresh;

    /// <summary>
    /// One chip per entered digit, so it needs at least correctCode.Length entries.
    /// </summary>
    public SpriteRenderer[] entryChips;

    bool gotWrong = false;

    public Color wrongColour;
    public Color offColour;
    public Color onColour;
    public Color selectedColour;
    public Color selectedColourOff;

    public SpriteRenderer lockSr;

    public Sprite unlockSprite;

    /// <summary>
    /// Cells entered since the last reset, in order.
    /// </summary>
    List<int> code;

    public int[] correctCode;

    int selectedValue = 0;

    bool complete = false;

    private void Awake()
    {
        code = new List<int>();
        buttonRefresh = new List<float>();
         
        for (int i = 0; i < buttons.Length; i++)
        {
            buttonRefresh.Add(0);
        }

        complete = false;
    }

    private void OnEnable()
    {
        LoopingAudioManager.Singleton.EnableLoop("Computer_Locked", .05f);
    }

    private void OnDisable()
    {
        LoopingAudioManager.Singleton.DisableLoop("Computer_Locked", .05f);
    }

    public void SelectSquare(int _selectedValue)
    {
        selectedValue = _selectedValue;
    }

    public void Update()
    {
        if (!complete)
        {
            if (Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.LeftArrow))
            {
                // Left and right both toggle within the row and wrap around; e.g. selection 2
                // becomes 3, and 3 becomes 2.
                if (selectedValue == 0 || selectedValue == 2)
                {
                    selectedValue++;
                }
                else
                {
                    selectedValue--;
                }

                buttons[selectedValue].GetComponent<Animator>().SetTrigger("Left");
            }
            else if (Input.GetKeyDown(KeyCode.D) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                if (selectedValue == 0 || selectedValue == 2)
                {
                    selectedValue++;
                }
                else
                {
                    selectedValue--;
                }

                buttons[selectedValue].GetComponent<Animator>().SetTrigger("Right");
            }
            else if (Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Up and down both jump between rows; e.g. 1 becomes 3 and 3 becomes 1.
                if (selectedValue == 0 || selectedValue == 1)
                {
                    selectedValue += 2;
                }
                else
                {
                    selectedValue -= 2;
                }

                buttons[selectedValue].GetComponent<Animator>().SetTrigger("Up");
            }
            else if (Input.GetKeyDown(KeyCode.S) || Input.GetKeyDown(KeyCode.DownArrow))
            {
                if (selectedValue == 0 || selectedValue == 1)
                {
                    selectedValue += 2;
                }
                else
                {
                    selectedValue -= 2;
                }

                buttons[selectedValue].GetComponent<Animator>().SetTrigger("Down");
            }
        }

        // Checked even after completion; PressCell returns early in that case.
        if(Utility.GetInputKeyDown())
        {
            PressCell(selectedValue);
        }

        // Colour priority: a complete lock shows all buttons off; a cooling or wrong state shows
        // off, or selectedColourOff when selected; otherwise selected or on.
        for (int i = 0; i < buttonRefresh.Count; i++)
        {
            if (complete)
            {
                buttons[i].color = offColour;
            }
            else if (buttonRefresh[i] > 0 || gotWrong == true)
            {
                buttons[i].color = offColour;
                if (selectedValue == i)
                {
                    buttons[i].color = selectedColourOff;
                }

                // Counts down only while above zero or in the wrong state; a value at or below
                // zero counts as ready.
                buttonRefresh[i] -= Time.deltaTime;
            }
            else if (selectedValue == i)
            {
                buttons[i].color = selectedColour;
            }
            else
            {
                buttons[i].color = onColour;
            }
        }
    }

    public void PressCell(int value)
    {
        if (complete)
        {
            return;
        }

        // The selection follows the pressed cell even while the wrong state blocks entry.
        selectedValue = value;
        if (gotWrong == true)
        {
            return;
        }

        // The wrong state blocks presses until ResetWrongState clears code, so code never grows
        // past correctCode.Length.
        code.Add(value);
        buttons[selectedValue].transform.parent.GetComponent<Animator>().SetTrigger("ShakeLight");
        buttonRefresh[value] = buttonRefreshTime;

        // Lights the chip for this entry; e.g. the third press lights entryChips[2].
        entryChips[code.Count - 1].color = onColour;
        entryChips[code.Count - 1].GetComponent<Animator>().SetTrigger("Shake");

        if (code.Count == correctCode.Length)
        {
            CompareCode();
        } else
        {
            AudioManager.Singleton.Play("Gameboy_Startup_Blip", Vector3.zero, 1f, .9f);
        }
    }

    public void CompareCode()
    {
        // Compares position by position and stops at the first mismatch.
        for (int i = 0; i < correctCode.Length; i++)
        {
            if (code[i] != correctCode[i])
            {
                //Incorrect input
                TriggerIncorrect();
                return;
            }
        }

        complete = true;

        lockSr.color = selectedColour;
        lockSr.GetComponent<Animator>().SetTrigger("Unlock");

        AudioManager.Singleton.Play("MechanicalUnlock");

        // Calls by method name, so renaming LoadNextLevel would break this delay.
        Invoke("LoadNextLevel", 3);
    }

    public void UnlockSprite()
    {
        lockSr.sprite = unlockSprite;
    }

    public void LoadNextLevel()
    {
        GetComponentInParent<ComputerMonitor>().LoadNextLevel();
    }

    public void TriggerIncorrect()
    {
        for (int i = 0; i < entryChips.Length; i++)
        {
            entryChips[i].color = wrongColour;    
        }

        gotWrong = true;

        // resetTime is an int, so the lockout lasts whole seconds.
        Invoke("ResetWrongState", resetTime);
        GetComponent<Animator>().SetTrigger("Shake");

        AudioManager.Singleton.Play("Gameboy_Startup_Blip", Vector3.zero, 1f, .57f);
    }

    public void ResetWrongState()
    {
        gotWrong = false;

        // Clearing code makes the next attempt start again at the first chip.
        code.Clear();

        for (int i = 0; i < entryChips.Length; i++)
        {
            entryChips[i].color = offColour;
        }
    }
}
