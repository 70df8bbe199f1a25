/*
 * A zoomed interaction. Enter shows the gameplay object, hides the world button, zooms the camera
 * onto this object plus an offset, and spawns a prefab under the spawn point. Escape asks the
 * camera to leave zoomed mode. Exit destroys the spawned copy and restores both objects.
 */
using UnityEngine;

public class SymbolFlash : ZoomedInterface
{
    public Vector3 cameraOffset;
    public float cameraSize;
    public GameObject toSpawn;
    GameObject spawned;
    public Transform spawnPoint;

    public GameObject gameplayObject;
    public GameObject worldUiButton;


    private void Awake()
    {
        gameplayObject.SetActive(false);
    }

    public void Enter()
    {
        gameplayObject.SetActive(true);
        worldUiButton.SetActive(false);
        Camera.main.GetComponent<CameraMovement>().EnableZoomedMode(cameraSize, cameraOffset + transform.position, this);
        spawned = Instantiate(toSpawn, spawnPoint);
    }

    public void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Camera.main.GetComponent<CameraMovement>().DisableZoomedMode();
        }
    }

    public override void Exit()
    {
        Destroy(spawned);
        worldUiButton.SetActive(true);
        gameplayObject.SetActive(false);
    }
}
