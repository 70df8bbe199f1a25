/*
 * Holds an Inspector-assigned array of sprite renderers; Awake does nothing.
 */
using UnityEngine;

public class SuccessChips : MonoBehaviour
{
    public SpriteRenderer[] sprites;

    public void Awake()
    {
        
    }
}
