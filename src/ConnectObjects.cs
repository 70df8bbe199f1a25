using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Draws a line from this object to otherPickup, flattened to z = 0.
/// </summary>
public class ConnectObjects : MonoBehaviour
{
    public Pickup otherPickup;

    LineRenderer lr;
    // Start is called before the first frame update
    void Start()
    {
        lr = GetComponent<LineRenderer>();
        lr.widthMultiplier = 0.5f;
    }

    // Update is called once per frame
    void Update()
    {
        // Both ends are rewritten every frame so the line follows either object as it moves.
        lr.positionCount = 2;
        lr.SetPosition(0, new Vector3(transform.position.x, transform.position.y, 0));
        lr.SetPosition(1, new Vector3(otherPickup.transform.position.x, otherPickup.transform.position.y, 0));
    }
}
