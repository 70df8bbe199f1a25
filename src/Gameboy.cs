/*
 * Shows a zoomable handheld console that runs a small platformer. EnterGameboy zooms the camera in
 * and starts a bootup countdown; when it runs out, Update calls StartGameboyGame, which loads the
 * saved level index and spawns that level and a fresh player. CompleteLevel advances and saves the
 * index and spawns the next level, and EvaluateMusic switches music layers by the current level's
 * flags, or plays a wind loop instead once SaveManager.keyGameboy is set. Exit overrides
 * ZoomedInterface and tears the session down.
 */
using UnityEngine;

public class Gameboy : ZoomedInterface
{
    [Header("Zoomed in settings")]
    public Vector3 cameraOffset;
    public float cameraSize;

    [Header("Level Refs")]
    public Transform gameboyGridLevelSpawn;
    public GameObject[] levels;
    private GameObject currentLevel;

    [Header("Level progress bar")]
    public GameObject playerPrefab;
    public GameObject playerRef;
    public int levelIndex = 0;
    
    public Animator bootUpSequence;
    /// <summary>
    /// The number of seconds from EnterGameboy until Update starts the game.
    /// </summary>
    public float bootupTime = 4.4f;

    public GameObject gameplayObject;

    public GameObject worldUiButton;
    public GameObject levelProgressBar;
    public Transform levelProgressToScale;

    public GameObject titleScreen;

    [Header("Audio")]
    public string musicLayerPad;
    public string musicLayerBass;
    public string musicLayerBlips;
    public string musicLayerMagic;

    /// <summary>
    /// EnterGameboy arms this countdown with bootupTime; booting blocks re-entry and is cleared by
    /// Update once StartGameboyGame has run.
    /// </summary>
    private float bootupTimeTracked;
    private bool booting;

    private void Awake()
    {
        gameplayObject.SetActive(false);
        levelProgressBar.SetActive(false);
        titleScreen.SetActive(false);

        worldUiButton.SetActive(false);
    }

    public void EnableGameboyFunctionality()
    {
        worldUiButton.SetActive(true);
    }

    public void EnterGameboy()
    {
        // Ignored while the bootup countdown runs.
        if(booting)
        {
            return;
        }

        gameplayObject.SetActive(true);
        worldUiButton.SetActive(false);
        levelProgressBar.SetActive(false);

        // Zoom into gameboy to begin bootup sequence
        bootUpSequence.gameObject.SetActive(true);
        // The zoom target is cameraOffset relative to this object's position.
        Camera.main.GetComponent<CameraMovement>().EnableZoomedMode(cameraSize, cameraOffset + transform.position, this);
        booting = true;
        bootupTimeTracked = bootupTime;
    }

    /// <summary>
    /// Runs only while booting. The saved level index is loaded before SpawnLevel so that play
    /// resumes at the stored level.
    /// </summary>
    public void StartGameboyGame()
    {
        // Stop bootup sequence and start game with level progress
        if (!booting)
        {
            return;
        }

        levelProgressBar.SetActive(true);
        bootUpSequence.gameObject.SetActive(false);
        titleScreen.SetActive(false);
        levelIndex = SaveManager.gameboyLevelIndex;
        SpawnLevel();

        if(playerRef != null)
        {
            Destroy(playerRef);
        }

        // The old player is only destroyed at the end of the frame, so the new one is reached
        // through its own reference.
        playerRef = Instantiate(playerPrefab, gameboyGridLevelSpawn);

        // Respawn also calls SpawnLevel, so the level is built once more and the player is moved
        // to that copy's spawn point.
        playerRef.GetComponent<GameboyPlayer>().Respawn();
    }

    private void Update()
    {
        if(booting)
        {
            // When the countdown drops below zero the game starts; booting is cleared only after
            // the call, because StartGameboyGame requires it to be set.
            bootupTimeTracked -= Time.deltaTime;
            if(bootupTimeTracked < 0f)
            {
                StartGameboyGame();
                booting = false;
            }
        }

        // Escape leaves zoomed mode at any time, even during bootup.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Camera.main.GetComponent<CameraMovement>().DisableZoomedMode();
        }

        // The rest runs only while a game is in progress, which shows as the level progress bar
        // being active.
        if(!levelProgressBar.activeSelf)
        {
            return;
        }

        // Once keyGameboy is set, the level music layers are faded out, and the wind loop is
        // requested every frame while a player exists.
        if(SaveManager.keyGameboy)
        {
            DisableMusic();
            if (playerRef != null)
            {
                LoopingAudioManager.Singleton.EnableLoop("Wind", 0.1f, 1f);
            }
        }

        // Debug. SKIP LEVEL
        if (Utility.instance.DEBUG_MODE && Input.GetKeyDown(KeyCode.Keypad1))
        {
            CompleteLevel();
        }
    }

    public Vector3 GetSpawnPos()
    {
        // Needs a spawned level. Only direct children are searched, the first tagged child wins,
        // and the level root is the fallback.
        Transform t = currentLevel.transform;

        // search for the Transform with tag "gameboy_respawn" in gameboy level prefabs
        foreach (Transform child in t)
        {
            if (child.CompareTag("gameboy_respawn"))
            {
                return child.position;
            }
        }

        return t.position;
    }

    public void SpawnLevel()
    {
        // The bar width is the share of levels up to and including the current one, so index 2 of
        // 5 levels gives 0.6.
        levelProgressToScale.localScale = new Vector3((float)(levelIndex + 1) / levels.Length, 1f, 1f);


        if (currentLevel != null)
        {
            // Destroy takes effect at the end of the frame, so the old level and the new one
            // coexist until then.
            Destroy(currentLevel);
        }

        currentLevel = Instantiate(levels[levelIndex], gameboyGridLevelSpawn);

        EvaluateMusic();
    }

    public void EvaluateMusic()
    {
        if(SaveManager.keyGameboy)
        {
            LoopingAudioManager.Singleton.EnableLoop("Wind", 0.1f, 1f);
            return;
        }

        // Each level prefab's root must carry a JumpingJimLevel. Its flags pick the layers, and
        // the bass and mild-blips loops replace each other.
        JumpingJimLevel level = currentLevel.GetComponent<JumpingJimLevel>();

        if (level.musicLayerBass)
        {
            LoopingAudioManager.Singleton.EnableLoop(musicLayerBass, 0.1f);
            LoopingAudioManager.Singleton.DisableLoop("JumpingJim_MildBlips", 0.1f);
        }
        else
        {
            LoopingAudioManager.Singleton.EnableLoop("JumpingJim_MildBlips", 0.1f);
            LoopingAudioManager.Singleton.DisableLoop(musicLayerBass, 0.1f);
        }

        if(level.musicLayerPad)
        {
            // The pad fades in over 2 s, while the other layers take 0.1 to 0.2 s.
            LoopingAudioManager.Singleton.EnableLoop(musicLayerPad, 2f);
        }
        else
        {
            LoopingAudioManager.Singleton.DisableLoop(musicLayerPad, 0.1f);
        }

        if(level.musicLayerMagic)
        {
            LoopingAudioManager.Singleton.EnableLoop(musicLayerMagic, 0.2f);
        }
        else
        {
            LoopingAudioManager.Singleton.DisableLoop(musicLayerMagic, 0.1f);
        }

        if (level.musicLayerBlips)
        {
            LoopingAudioManager.Singleton.EnableLoop(musicLayerBlips, 0.1f);
        }
        else
        {
            LoopingAudioManager.Singleton.DisableLoop(musicLayerBlips, 0.1f);
        }
    }

    public void DisableMusic()
    {
        LoopingAudioManager.Singleton.DisableLoop("JumpingJim_MildBlips", 0.1f);
        LoopingAudioManager.Singleton.DisableLoop(musicLayerBass, 0.1f);
        LoopingAudioManager.Singleton.DisableLoop(musicLayerPad, 0.1f);
        LoopingAudioManager.Singleton.DisableLoop(musicLayerMagic, 0.1f);
        LoopingAudioManager.Singleton.DisableLoop(musicLayerBlips, 0.1f);
    }

    public void CompleteLevel()
    {
        // On the last level nothing happens: with 5 levels, index 4 is never advanced or saved
        // again.
        if (levelIndex < levels.Length - 1)
        {
            levelIndex += 1;

            SaveManager.gameboyLevelIndex = levelIndex;
            SaveManager.SaveNow();

            SpawnLevel();
        }
    }

    public override void Exit()
    {
        // The level is destroyed here only if a player exists.
        if(playerRef != null)
        {
            Destroy(playerRef);
            Destroy(currentLevel);
        }

        levelProgressBar.SetActive(false);
        DisableMusic();
        LoopingAudioManager.Singleton.DisableLoop("Wind", 0.1f);
        worldUiButton.SetActive(true);
        gameplayObject.SetActive(false);
        bootUpSequence.gameObject.SetActive(false);
        // Clearing the countdown lets EnterGameboy start over.
        booting = false;
        bootupTimeTracked = 0f;
    }
}
