/*
 * A map icon that bobs in place and, when chosen, sends play to its grid room. SetOriginalPosition
 * stores the room coordinate, and TraverseToRoom later hands it to GridManager after passing false
 * to the map's post-transition state.
 */
using UnityEngine;

public class MapNode : MonoBehaviour
{
    float timeOffsetX;
    float timeOffsetY;
    public Transform positionToModulate;
    public SpriteRenderer circleSr;
    public SpriteRenderer backgroundSr;


    Vector2Int gridCoordinate;

    private void Awake()
    {
        // Random phases in 0–5 keep nodes from bobbing in sync.
        timeOffsetX = Random.Range(0f, 5f);
        timeOffsetY = Random.Range(0f, 5f);
    }

    private void OnEnable()
    {
    }


    public void TraverseToRoom()
    {
        // Skipped mid-transition, so the current room coordinate is never changed during one.
        if(FindFirstObjectByType<CameraMovement>().GetIsTransitioning()) { return; }

        GridManager.Singleton.currentRoomCoordinate = gridCoordinate;
        FindFirstObjectByType<GeneratedMap>().SetMapStateAfterTransition(false);
        GridManager.Singleton.BeginTraverseRoom(new Vector2Int(0,0), true);

    }

    public void SetOriginalPosition(Vector3 originalLocalPosition, Vector2Int gridCoordinate)
    {
        this.gridCoordinate = gridCoordinate;
        transform.localPosition = originalLocalPosition; 
    }

    private void Update()
    {
        // Each axis swings ±0.3 units with a period of 2π/0.4 ≈ 15.7 seconds.
        positionToModulate.localPosition = new Vector3(Mathf.Sin(Time.time * 0.4f + timeOffsetX) * 0.3f, Mathf.Sin(Time.time * 0.4f + timeOffsetY) * 0.3f, 0);
    }

}
