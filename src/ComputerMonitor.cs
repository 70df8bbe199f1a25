/*
 * Zoomed computer interface. Enter shows the gameplay object, hides the world button, zooms the
 * main camera on the monitor and spawns the level index stored in SaveManager. LoadNextLevel
 * advances the index, wrapping, saves it and respawns. Escape leaves zoomed mode, and the camera
 * then calls Exit to restore the world button.
 */
using UnityEngine;

public class ComputerMonitor : ZoomedInterface
{
    public Vector3 cameraOffset;
    public float cameraSize;

    public GameObject[] levels;
    GameObject currentLevel;
    public Transform levelSpawnPoint;

    public GameObject gameplayObject;
    public GameObject worldUiButton;

    public Transform camera;

    int levelIndex;

    private void Awake()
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
        gameplayObject.SetActive(true);
        worldUiButton.SetActive(false);
        levelIndex = SaveManager.computerLevelIndex;

        // Puts the inner gameplay camera back at its rest position before the level spawns.
        camera.localPosition = Vector3.zero;

        Camera.main.GetComponent<CameraMovement>().EnableZoomedMode(cameraSize, cameraOffset + transform.position, this);

        LoadLevel();
    }

    public void MoveCameraToRoom(Vector3 position)
    {
        camera.position = new Vector3(position.x, position.y, camera.position.z);
    }

    public void LoadNextLevel()
    {
        levelIndex++;
        // Wraps to the first level; e.g. with 3 levels, index 2 advances to 3 and resets to 0.
        if (levelIndex > levels.Length - 1)
        {
            levelIndex = 0;
        }

        SaveManager.computerLevelIndex = levelIndex;
        SaveManager.SaveNow();
        LoadLevel();
    }

    public void LoadLevel()
    {
        // Only one level instance exists at a time; the previous one is deactivated, so its
        // OnDisable runs before the next level's OnEnable, and destroyed before spawning.
        if (currentLevel != null)
        {
            currentLevel.SetActive(false);
            Destroy(currentLevel);
        }

        currentLevel = Instantiate(levels[levelIndex], levelSpawnPoint);
    }

    void Update()
    {
        // Safe to press outside zoom, since DisableZoomedMode returns early when not zoomed.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Camera.main.GetComponent<CameraMovement>().DisableZoomedMode();
        }
    }

    public override void Exit()
    {
        worldUiButton.SetActive(true);
        gameplayObject.SetActive(false);
    }
}
