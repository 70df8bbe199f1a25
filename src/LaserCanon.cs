/*
 * Traces a laser from rayOrigin each frame, bouncing it off colliders on mirrorLayer, and feeds
 * the bend points to the LineRenderer as a polyline at this object's z.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LaserCanon : MonoBehaviour
{
    [Header("Laser Settings")]
    public Transform rayOrigin;
    public Vector2 initialRayDirection = Vector2.right;
    public LayerMask mirrorLayer;
    public float maxRayDistance = 100f;
    public int maxReflections = 10;

    LineRenderer lineRenderer;

    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        Compute();
    }

    void Update()
    {
        Compute();
    }

    void Compute()
    {
        List<Vector3> points = new List<Vector3>();

        Vector2 rayStart = rayOrigin.position;
        // The start direction is taken in world space and is not rotated by this transform.
        Vector2 rayDirection = initialRayDirection.normalized;

        points.Add(rayStart); // Start point

        // Each pass casts once. A hit adds the hit point, reflects the direction about the surface
        // normal and restarts 0.01 beyond the hit, so the same surface is not hit again at once.
        for (int i = 0; i < maxReflections; i++)
        {
            RaycastHit2D hit = Physics2D.Raycast(rayStart, rayDirection, maxRayDistance, mirrorLayer);

            if (hit.collider != null)
            {
                points.Add(hit.point);

                // Reflect the ray
                rayDirection = Vector2.Reflect(rayDirection, hit.normal);

                // Offset for next ray to avoid hitting the same collider immediately
                rayStart = hit.point + rayDirection * 0.01f;
            }
            else
            {
                // No hit - just draw straight to max distance
                points.Add(rayStart + rayDirection * maxRayDistance);
                // If every one of the maxReflections casts hits, the line ends at the last hit.
                // Two bounces followed by a miss give four points.
                break;
            }
        }

        lineRenderer.positionCount = points.Count;
        for (int i = 0; i < points.Count; i++)
        {
            lineRenderer.SetPosition(i, new Vector3(points[i].x, points[i].y, transform.position.z));
        }
    }
}
