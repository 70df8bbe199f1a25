using UnityEngine;

/// <summary>
/// Maps a point on the surface that shows targetCamera's render texture into targetCamera's world.
/// </summary>
public class ProjectTextureToCamera : MonoBehaviour
{
    public Renderer surface;
    public Camera targetCamera;

    public Vector2 ReprojectPosition(Vector2 point)
    {
        // Where the point lies on the surface, 0 to 1 on each axis (clamped at its edges).
        Bounds bounds = surface.bounds;
        float u = Mathf.InverseLerp(bounds.min.x, bounds.max.x, point.x);
        float v = Mathf.InverseLerp(bounds.min.y, bounds.max.y, point.y);

        // The same place in the orthographic camera's view.
        float halfHeight = targetCamera.orthographicSize;
        float halfWidth = halfHeight * targetCamera.aspect;
        Vector3 center = targetCamera.transform.position;
        return new Vector2(center.x + (u * 2f - 1f) * halfWidth, center.y + (v * 2f - 1f) * halfHeight);
    }
}
