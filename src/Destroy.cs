/*
 * Destroys its own GameObject timeUntilDestroy seconds after Start.
 */
using UnityEngine;

public class Destroy : MonoBehaviour
{
    public float timeUntilDestroy;
    public void Start()
    {
        Invoke("PerformDestroy", timeUntilDestroy);
    }

    public void PerformDestroy()
    {
        Destroy(gameObject);
    }
}
