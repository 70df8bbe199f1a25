/*
 * Runs a zoomed-in puzzle of toggle columns in front of a stone. Enter shows the puzzle and zooms
 * the camera. Once every column reports correct, Update locks the columns and plays a spin-down
 * sound. It then marks the columns complete one at a time, opens the stone and saves that it
 * opened. Looping music layers follow the saved stone and phone-key flags, and Exit hides the
 * puzzle and fades all of them out.
 */
using UnityEngine;

public class LinePuzzle_Phone : ZoomedInterface
{

    public GameObject gameplayObject;
    public GameObject worldUiButton;

    public float cameraSize;
    public Vector3 cameraOffset;
    public Animator stoneAnimator;
    public ToggleColumn[] columns;

    public Color incompleteColour;
    public Color completeColour;
    public Color disabledColour;

    public float timeBetweenShowingComplete;
    float showingCompleteTracked;
    /// <summary>
    /// Next column to show as complete; it equals columns.Length when the reveal is done or
    /// skipped.
    /// </summary>
    int showingCompleteColumnIndex;

    /// <summary>
    /// Last seen phone-key flag, compared each frame to catch the key being collected while zoomed
    /// in.
    /// </summary>
    bool _keyState;

    /// <summary>
    /// Lets the spin-down sound play once per Enter.
    /// </summary>
    bool _playDisableSound;

    void Start()
    {

        gameplayObject.SetActive(false);
        worldUiButton.SetActive(false);

    }

    public void EnableFunctionality()
    {

        worldUiButton.SetActive(true);

    }

    public void Enter()
    {

        _playDisableSound = true;
        showingCompleteColumnIndex = 0;

        _keyState = SaveManager.keyPhone;

        gameplayObject.SetActive(true);
        worldUiButton.SetActive(false);

        if(SaveManager.keyStoneHasOpened == true || SaveManager.keyPhone == true)
        {

            // The puzzle is already solved, so starting the reveal index at the end skips the
            // one-by-one reveal in Update.
            showingCompleteColumnIndex = columns.Length; 

            for (int i = 0; i < columns.Length; i++)
            {

                columns[i].SetCanBeInteractedWith(false);
                columns[i].SetColour(completeColour);
                columns[i].SetToCorrectIndex(-1);

            }

            stoneAnimator.SetTrigger("HasOpened");

        }
        else
        {

            for (int i = 0; i < columns.Length; i++)
            {

                columns[i].SetColour(incompleteColour);

            }

        }

        EnableOrDisableKeyMusic();

        Camera.main.GetComponent<CameraMovement>().EnableZoomedMode(cameraSize, cameraOffset + transform.position, this);

    }

    public void EnableOrDisableKeyMusic()
    {

        // With the key collected, only wind and the cave loop play, and every puzzle layer is
        // faded out.
        if (SaveManager.keyPhone == true)
        {

            LoopingAudioManager.Singleton.EnableLoop("Wind", 0.1f, 1);

            LoopingAudioManager.Singleton.EnableLoop("Phone_LoopCave", 0.1f, 1);

            LoopingAudioManager.Singleton.DisableLoop("Phone_LoopMagic", 0.1f);
            LoopingAudioManager.Singleton.DisableLoop("Phone_LoopLow", 0.1f);
            LoopingAudioManager.Singleton.DisableLoop("Phone_LoopHigh", 0.1f);
            LoopingAudioManager.Singleton.DisableLoop("Phone_LoopBass", 0.1f);

            return;

        }

        if (SaveManager.keyStoneHasOpened == true)
        {

            LoopingAudioManager.Singleton.EnableLoop("Phone_LoopMagic", 0.4f, 1);

        }

        LoopingAudioManager.Singleton.EnableLoop("Phone_LoopCave", 0.1f, 1);
        LoopingAudioManager.Singleton.EnableLoop("Phone_LoopLow", 3, 1);
        LoopingAudioManager.Singleton.EnableLoop("Phone_LoopHigh", 3, 1);
        LoopingAudioManager.Singleton.EnableLoop("Phone_LoopBass", 6, 1);

        LoopingAudioManager.Singleton.DisableLoop("Wind", 0.4f);

    }

    public void Update()
    {

        if(Input.GetKeyDown(KeyCode.Escape) == true)
        {

            Camera.main.GetComponent<CameraMovement>().DisableZoomedMode();

        }

        // Nothing below runs until every column is correct, including the key-flag check at the
        // end.
        for (int i = 0; i < columns.Length; i++)
        {

            if(columns[i].IsCorrectIndex() == false)
            {

                // Not done yet.
                return;

            }

        }

        // Index 0 means the reveal has not begun, so this lock-down happens on the first solved
        // frame.
        if(SaveManager.keyStoneHasOpened == false && showingCompleteColumnIndex == 0)
        {

            // Disable the columns because the puzzle is done. In case they accidentally changed
            // the columns at exactly the same time as another column.
            for (int i = 0; i < columns.Length; i++)
            {

                columns[i].SetCanBeInteractedWith(false);
                columns[i].SetColour(disabledColour);

            }

            // Play the disable sound. But with a delay. Because we want the solving colum sounds to have priority.
            if (_playDisableSound == true)
            {

                _playDisableSound = false;
                // Starting the timer at -1.8 delays the first column by an extra 1.8 s. With
                // timeBetweenShowingComplete 0.5, the first column shows after 2.3 s and the rest
                // follow every 0.5 s.
                showingCompleteTracked = -1.8f;
                AudioManager.Singleton.Play("Phone_PressSpindown", Vector3.zero, 1, 1);

            }

        }

        if (showingCompleteColumnIndex < columns.Length)
        {

            // Show each column as solved, individually, rather than all at once, which would sound mechanical.
            showingCompleteTracked += Time.deltaTime;

            if (showingCompleteTracked > timeBetweenShowingComplete)
            {

                // Sound names come from each column's correctIndex, so a column whose answer is 2
                // plays PhoneTapRow2 and PhoneWinRow2.
                AudioManager.Singleton.Play("PhoneTapRow" + columns[showingCompleteColumnIndex].correctIndex.ToString(), Vector3.zero, 1, 1);
                AudioManager.Singleton.Play("PhoneWinRow" + columns[showingCompleteColumnIndex].correctIndex.ToString(), Vector3.zero, 1, 1);

                columns[showingCompleteColumnIndex].SetColour(completeColour);
                columns[showingCompleteColumnIndex].Jolt();

                showingCompleteColumnIndex++;

                showingCompleteTracked = 0;

            }

        }
        else if (SaveManager.keyStoneHasOpened == false)
        {

            // Open the stone.
            stoneAnimator.SetTrigger("Open");
            // Setting the flag before saving both persists it and stops this branch from running
            // again.
            SaveManager.keyStoneHasOpened = true;
            SaveManager.SaveNow();

            EnableOrDisableKeyMusic();

        }

        if (_keyState != SaveManager.keyPhone)
        {

            EnableOrDisableKeyMusic();

        }

        _keyState = SaveManager.keyPhone;

    }

    /// <summary>
    /// Fades out every loop that EnableOrDisableKeyMusic may have started.
    /// </summary>
    public override void Exit()
    {

        worldUiButton.SetActive(true);
        gameplayObject.SetActive(false);

        LoopingAudioManager.Singleton.DisableLoop("Phone_LoopMagic", 0.05f);
        LoopingAudioManager.Singleton.DisableLoop("Phone_LoopLow", 0.05f);
        LoopingAudioManager.Singleton.DisableLoop("Phone_LoopHigh", 0.05f);
        LoopingAudioManager.Singleton.DisableLoop("Phone_LoopBass", 0.05f);
        LoopingAudioManager.Singleton.DisableLoop("Phone_LoopCave", 0.05f);
        LoopingAudioManager.Singleton.DisableLoop("Wind", 0.05f);

    }


}
