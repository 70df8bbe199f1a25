/*
 * Keeps exactly one entry of apps active on the computer screen and sets looping music layers from
 * the active app's flags. Every switch ends in ReactToNewApp, which resets the CRT resolution,
 * shows the back button only for apps with a parent, updates the key and wind loops, and then sets
 * the pad, bass, drone and cave layers. Update watches the computer-key and broken-cage save flags
 * and re-runs the key-music logic when allowKeyMusic changes.
 */
using UnityEngine;

public class ComputerAppManager : MonoBehaviour
{
    public AppData[] apps;
    private AppData currentApp;

    public GameObject backButton;

    public string musicLayerPad;
    public string musicLayerBass;
    public string musicLayerDrone;
    public string musicLayerKey;
    public string musicLayerCave;

    bool prevKeyState = false;
    bool prevKeyCageState = false;

    /// <summary>
    /// True only while the cage is broken but the computer key is not yet collected.
    /// </summary>
    bool allowKeyMusic = false;

    public void Awake()
    {
        AudioManager.Singleton.Play("Computer_Startup");

        currentApp = GetComponent<AppData>();

        for (int i = 0; i < apps.Length; i++)
        {
            apps[i].gameObject.SetActive(false);
        }

        // Requires apps to hold at least one entry; apps[0] is the screen shown at startup.
        apps[0].gameObject.SetActive(true);
        currentApp = apps[0];
        ReactToNewApp();
    }

    public void LoadApp(AppData appData)
    {
        for (int i = 0; i < apps.Length; i++)
        {
            apps[i].gameObject.SetActive(false);
        }

        // Activates appData after the loop, so an app that isn't in apps is still shown.
        appData.gameObject.SetActive(true);

        currentApp = appData;
        ReactToNewApp();
    }

    /// <summary>
    /// Index must lie within apps; all other entries are deactivated in the same pass.
    /// </summary>
    public void LoadApp(int index)
    {
        for (int i = 0; i < apps.Length; i++)
        {
            if (i == index)
            {
                apps[i].gameObject.SetActive(true);
            }
            else
            {
                apps[i].gameObject.SetActive(false);
            }
        }

        currentApp = apps[index];
        ReactToNewApp();
    }

    /// <summary>
    /// Leaves the key layer alone; the drone fades over the longer 0.4 s.
    /// </summary>
    public void DisableRegularMusic()
    {
        LoopingAudioManager.Singleton.DisableLoop(musicLayerPad, .1f);
        LoopingAudioManager.Singleton.DisableLoop(musicLayerBass, .1f);
        LoopingAudioManager.Singleton.DisableLoop(musicLayerDrone, .4f);
        LoopingAudioManager.Singleton.DisableLoop(musicLayerCave, .1f);
    }

    void ReactToNewApp()
    {
        FindFirstObjectByType<FadeCRTOnZoom>().ResetResolution();
              
        if (currentApp.parentApp != null)
        {
            backButton.SetActive(true);
        } else
        {
            backButton.SetActive(false);
        }

        EnableOrDisableKeyMusic();
        
        // Once the computer key is collected, the key app silences the regular layers and returns
        // before the per-layer settings below.
        if (currentApp.musicKey && SaveManager.keyComputer == true)
        {
            DisableRegularMusic();
            return;
        }

        if (currentApp.musicCave)
        {
            LoopingAudioManager.Singleton.EnableLoop(musicLayerCave, .1f);
        }
        else
        {
            LoopingAudioManager.Singleton.DisableLoop(musicLayerCave, .1f);
        }

        if (currentApp.musicPad)
        {
            LoopingAudioManager.Singleton.EnableLoop(musicLayerPad, .1f);
        } else
        {
            LoopingAudioManager.Singleton.DisableLoop(musicLayerPad, .1f);
        }

        if (currentApp.musicBass)
        {
            LoopingAudioManager.Singleton.EnableLoop(musicLayerBass, .1f);
        }
        else
        {
            LoopingAudioManager.Singleton.DisableLoop(musicLayerBass, .1f);
        }

        if (currentApp.musicDrone)
        {
            LoopingAudioManager.Singleton.EnableLoop(musicLayerDrone, .4f);
        }
        else
        {
            LoopingAudioManager.Singleton.DisableLoop(musicLayerDrone, .4f);
        }
    }

    /// <summary>
    /// On the key app, the key layer plays only while allowed, and wind replaces the regular music
    /// once the key is collected; any other app stops both wind and key layer.
    /// </summary>
    public void EnableOrDisableKeyMusic()
    {
        if (currentApp.musicKey)
        {
            if (allowKeyMusic)
            {
                LoopingAudioManager.Singleton.EnableLoop(musicLayerKey, .4f);
            } else
            {
                LoopingAudioManager.Singleton.DisableLoop(musicLayerKey, .1f);
            }

            if (SaveManager.keyComputer == true)
            {
                LoopingAudioManager.Singleton.EnableLoop("Wind", .1f);
                DisableRegularMusic();
            } else
            {
                LoopingAudioManager.Singleton.DisableLoop("Wind", .4f);
            }
        } else
        {
            LoopingAudioManager.Singleton.DisableLoop("Wind",.1f);
            LoopingAudioManager.Singleton.DisableLoop(musicLayerKey, .1f);
        }
    }

    void Update()
    {
        bool wasKeyMusicAllowed = allowKeyMusic;

        // Recomputed only when either flag changed since the last frame; e.g. the cage breaking
        // sets it true, and collecting the key later sets it false, each triggering
        // EnableOrDisableKeyMusic once.
        if (prevKeyState != SaveManager.keyComputer || prevKeyCageState != SaveManager.keyCageBrokenComputer)
        {
            if (SaveManager.keyCageBrokenComputer && !SaveManager.keyComputer)
            {
                allowKeyMusic = true;
            } else
            {
                allowKeyMusic = false;
            }
        }

        if (wasKeyMusicAllowed != allowKeyMusic)
        {
            EnableOrDisableKeyMusic();
        }

        // Stored after the comparison so the next frame sees this frame's values.
        prevKeyState = SaveManager.keyComputer;
        prevKeyCageState = SaveManager.keyCageBrokenComputer;
    }
}
