/*
 * Empty component whose only effect is requiring a Camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CaptureWorldUIHitsOnTexture : MonoBehaviour
{
}
