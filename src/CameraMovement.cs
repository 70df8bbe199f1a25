/*
 * Drives the main orthographic camera in two ways: a zoomed mode that moves and resizes the camera
 * onto a ZoomedInterface and later restores the old position and size, and a shutter transition.
 * Start caches the GridManager and the starting orthographic size, and Update needs both. Each
 * frame, Update compares previousCell with the grid's current room coordinate and fires the
 * "Shutter" animator trigger when they differ. The transitioning flag stays set from
 * TriggerShutter until UpdateCameraPosition finishes an in-scene transition. UpdateCameraPosition
 * either loads the scene queued by TransitionScene or resets the map and moves the camera back to
 * the origin room.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;

public class CameraMovement : MonoBehaviour
{
    /// <summary>
    /// Room coordinate the camera last reacted to; TriggerShutter syncs it to the grid, so one room
    /// change fires the shutter only once.
    /// </summary>
    public Vector2Int previousCell;
    private GridManager gridManager;

    private bool transitioning = false;
    bool toNewScene = false;
    private string newScene;

    private UnityEvent zoomedInEvent;

    /// <summary>
    /// Size captured in Start; DisableZoomedMode restores it and GetZoomedInScaler divides by the
    /// current size.
    /// </summary>
    private float originalSize = 0;

    /// <summary>
    /// Position before zooming in; it is saved only when entering from unzoomed, so chained
    /// EnableZoomedMode calls still return to the first spot.
    /// </summary>
    private Vector2 previousPos;

    private bool inZoomedMode = false;

    private ZoomedInterface zoomedInterface;

    public GameObject[] hideOnZoom;

    /// <summary>
    /// Half-extents of a box centred on the camera; the gizmo draws it at twice these values on
    /// each axis.
    /// </summary>
    public Vector2 pickupBounds;

    // Start is called before the first frame update
    void Start()
    {
        gridManager = FindAnyObjectByType<GridManager>();
        originalSize = GetComponent<Camera>().orthographicSize;
        inZoomedMode = false;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(new Vector3(transform.position.x, transform.position.y, 0), new Vector3(pickupBounds.x * 2, pickupBounds.y * 2, 0));
    }

    /// <summary>
    /// Clamps x and y into the pickupBounds box around the camera and keeps z; e.g. camera at
    /// (10,5), bounds (4,3): (20,0,7) becomes (14,2,7).
    /// </summary>
    public Vector3 ClampPositionToCameraBounds(Vector3 pos)
    {
        return new Vector3(Mathf.Clamp(pos.x, transform.position.x - pickupBounds.x, transform.position.x + pickupBounds.x),
            Mathf.Clamp(pos.y, transform.position.y - pickupBounds.y, transform.position.y + pickupBounds.y), pos.z);
    }

    public bool GetIsTransitioning()
    {
        return transitioning;
    }

    public bool isZoomedIn()
    {
        return inZoomedMode;
    }

    /// <summary>
    /// Grows as the camera zooms in; e.g. original size 5 and zoomed size 2.5 give 2, and the
    /// unzoomed camera gives 1.
    /// </summary>
    public float GetZoomedInScaler()
    {
        return originalSize / GetComponent<Camera>().orthographicSize;
    }

    public void EnableZoomedMode(float camSize, Vector3 camPosition, ZoomedInterface _zoomedInterface)
    {
        // Only the first entry records the return position and plays the click, so switching
        // straight between zoom targets keeps the original position.
        if (!inZoomedMode)
        {
             previousPos = transform.position;
            AudioManager.Singleton.Play("CameraZoomClick");
        }
        zoomedInterface = _zoomedInterface;

        for (int i = 0; i < hideOnZoom.Length; i++)
        {
            hideOnZoom[i].SetActive(false);
        }

        inZoomedMode = true;

        // Keeps the camera's own z so its depth relative to the scene does not change.
        transform.position = new Vector3(camPosition.x, camPosition.y, transform.position.z);
        GetComponent<Camera>().orthographicSize = camSize;
    }

    public void DisableZoomedMode()
    {
        // Outside zoom there is nothing to leave, so the camera stays where it is.
        if (!inZoomedMode)
        {
            return;
        }

        for (int i = 0; i < hideOnZoom.Length; i++)
        {
            hideOnZoom[i].SetActive(true);
        }

        AudioManager.Singleton.Play("CameraZoomClick", Vector3.zero, 1f, .8f);

        // The restore must come before zoomedInterface.Exit, so Exit runs with the camera already
        // back at its normal view and inZoomedMode already false.
        transform.position = new Vector3(previousPos.x, previousPos.y, transform.position.z);
        GetComponent<Camera>().orthographicSize = originalSize;
        inZoomedMode = false;

        if (zoomedInterface != null)
        {
            zoomedInterface.Exit();
        }

        zoomedInterface = null;
    }

    // Update is called once per frame
    void Update()
    {
        // While zoomed, the held pickup is released every frame, so nothing can be carried during
        // zoom.
        if (isZoomedIn())
        {
            PickupManager.Singleton.ReleaseTargetPickup();
        }

        // Fires once per room change, because TriggerShutter copies the new coordinate into
        // previousCell.
        if (previousCell != gridManager.currentRoomCoordinate)
        {
           TriggerShutter();
        }
    }

    public void TriggerShutter()
    {
        GetComponent<Animator>().SetTrigger("Shutter");
        transitioning = true;
        previousCell = gridManager.currentRoomCoordinate;
        // Clears any queued scene load; TransitionScene sets toNewScene only after calling this,
        // and the reverse order would wipe the request.
        toNewScene = false;
    }

    public void TransitionScene(string newScene)
    {
        TriggerShutter();

        toNewScene = true;
        this.newScene = newScene;
    }

    /// <summary>
    /// Loads the queued scene, or resets the map state, hides the win stars, re-enters room (0,0)
    /// and puts the camera at (0,0,-100).
    /// </summary>
    void UpdateCameraPosition()
    {
        if (toNewScene)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(newScene);
            
        } else
        {
            GeneratedMap.Singleton.SetMapState(GeneratedMap.Singleton.GetMapStateAfterTransition());
            WinStars.Singleton.DisableWinStars();
            gridManager.TraverseRoom(new Vector2Int(0, 0));
            transitioning = false; 

            transform.position = new Vector3(0, 0, -100);
        }
    }

    public void PlaySound_ShutterStart()
    {
        AudioManager.Singleton.Play("ShutterStart");
    }

    public void PlaySound_ShutterEnd()
    {
        AudioManager.Singleton.Play("ShutterEnd");
    }
}
