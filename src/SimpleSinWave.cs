using UnityEngine;

/// <summary>
/// Bobs the object along axis on a sine wave while enabled. It moves the object by the change in its
/// offset each frame, so other moves are kept, and takes its offset back off when disabled.
/// </summary>
public class SimpleSinWave : MonoBehaviour
{
    public Vector3 axis = Vector3.up;
    public float amplitude = 0.1f;
    public float frequency = 1f;

    private float time;
    private float lastOffset;

    private void OnEnable()
    {
        time = 0f;
        lastOffset = 0f;
    }

    private void OnDisable()
    {
        transform.localPosition -= axis * lastOffset;
        lastOffset = 0f;
    }

    private void Update()
    {
        time += Time.deltaTime;
        float offset = Mathf.Sin(time * frequency * 2f * Mathf.PI) * amplitude;
        transform.localPosition += axis * (offset - lastOffset);
        lastOffset = offset;
    }
}
