/*
 * Each frame, draws a two-point line from an anchor to an end transform and turns the end so its X
 * axis points along the rope, away from the anchor.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class InverseKinematicRope : MonoBehaviour
{

    public Transform anchor;       // Fixed point (e.g., attached to the wall)
    public Transform end;          // Swingable hammer end
    public Color ropeColor = Color.white;    // Color of the rope (default is white)

    LineRenderer lineRenderer;

    void Awake()
    {
       
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.positionCount = 2;
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        // The colour is read only here, so changing ropeColor after Awake does not recolour the
        // line.
        lineRenderer.startColor = ropeColor;
        lineRenderer.endColor = ropeColor;
        lineRenderer.startWidth = 0.3f;
        lineRenderer.endWidth = 0.3f;

    }

    void LateUpdate()
    {

        lineRenderer.SetPosition(0, anchor.position);
        lineRenderer.SetPosition(1, end.position);
     
        // Atan2 of the anchor-to-end offset gives the rope angle, so an end straight below the
        // anchor gets -90 degrees.
        end.transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(end.position.y - anchor.position.y, end.position.x - anchor.position.x) * Mathf.Rad2Deg);

    }

}
