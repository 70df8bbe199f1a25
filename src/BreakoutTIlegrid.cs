/*
 * An empty behaviour whose Start and Update run no code.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class BreakoutTIlegrid : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
