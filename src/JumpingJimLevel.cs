using UnityEngine;

/// <summary>
/// Holds flags only and has no behaviour of its own.
/// </summary>
public class JumpingJimLevel : MonoBehaviour
{

    // Assigns what music layers will play during your given level.
    public bool musicLayerPad;
    public bool musicLayerBass;
    public bool musicLayerBlips;
    public bool musicLayerMagic;

}
