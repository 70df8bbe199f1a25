/*
 * Plays the credits. After initalDurationSeconds it shows each creditElements entry in turn for
 * its durationSeconds, then returns to GameScene 5 seconds after the last. Leaving the first entry
 * needs all four keys: with them it records reachedCredits, saves and unlocks the achievement;
 * without them it returns to GameScene at once. The first entry's timer pauses while a Keys object
 * exists and is not ready to transition. The crickets loop lasts as long as this component.
 */
using UnityEngine;

public class Credits : MonoBehaviour
{
    [System.Serializable]
    public class CreditItem
    {
        public GameObject gameobject;
        public float durationSeconds;
    }

    public CreditItem[] creditElements;

    private int currentCreditItem = 0;
    private float currentCreditTimeTracked = 0;

    public float initalDurationSeconds;

    private bool rollCredits = false;

    public void Start()
    {
        Invoke("RollCredits", initalDurationSeconds);
        LoopingAudioManager.Singleton.EnableLoop("Crickets",-1f);
        SaveManager.SaveNow();
    }

    public void OnDestroy()
    {
        LoopingAudioManager.Singleton.DisableLoop("Crickets", -1f);
    }

    public void RollCredits()
    {
        //Never rolled
        currentCreditItem = -1;
        rollCredits = true;
        StepToNextItem();
    }

    // Update is called once per frame
    public void Update()
    {
        if(!rollCredits)
        {
            return;
        }

        // Past the last item, Update stops counting while the delayed scene return is pending.
        if (currentCreditItem >= creditElements.Length)
        {
            return;
        }

         
        Keys keys = FindFirstObjectByType<Keys>();

        // Holds the first item's timer until the Keys object reports it is ready.
        if (currentCreditItem == 0 && keys != null && !keys.GetReadyToTransition())
        {
            return;
        }

        currentCreditTimeTracked += Time.deltaTime;

        if (currentCreditTimeTracked > creditElements[currentCreditItem].durationSeconds)
        {
            StepToNextItem();
        }
    }

    void LoadScene()
    {
    }

    void ReturnToGameScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
    }

    public void StepToNextItem()
    {
        if (currentCreditItem >= 0)
        {
            creditElements[currentCreditItem].gameobject.SetActive(false);
        }

        //Special cutscene requirements
        if (currentCreditItem == 0)
        {
            // All four key flags are needed to pass the first item; missing any one sends the
            // player back to GameScene.
            if (SaveManager.keyComputer && SaveManager.keyPhone && SaveManager.keyRobot && SaveManager.keyGameboy)
            {
                SaveManager.reachedCredits = true;
                SaveManager.SaveNow();
                SteamIntergration.UnlockAchievement("Game_Complete");
            }
            else
            {
                ReturnToGameScene();
                return;
            }
        }

        FinishStep();
    }

    private void FinishStep()
    {
        currentCreditTimeTracked = 0;

        if (currentCreditItem == 0)
        {
            // Plays only when stepping past item 0.
            AudioManager.Singleton.Play("CreditsClick");
        }

        currentCreditItem++;
        // After the last item, no element is activated and GameScene loads after 5 seconds.
        if (currentCreditItem >= creditElements.Length)
        {
            //Credits are done
            Invoke("ReturnToGameScene", 5);
        }
        else
        {
            creditElements[currentCreditItem].gameobject.SetActive(true);
        }
    }
}
