using UnityEngine;

/// <summary>
/// Spins the object about z while enabled.
/// </summary>
public class Rotator : MonoBehaviour
{
    public float degreesPerSecond = 360f;

    private void Update()
    {
        transform.Rotate(new Vector3(0, 0, degreesPerSecond * Time.deltaTime));
    }
}
