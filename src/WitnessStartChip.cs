/*
 * Lets the player trace a path across a grid of linked anchors with the cursor. Awake walks the
 * anchor graph breadth-first from the start anchor and creates one guide line per link.
 * StartMoving seeds the path with the start anchor. From then on, Update moves the line end along
 * the current anchor's links, extends or backtracks the path when the cursor reaches a neighbour,
 * and redraws the active line and its end piece. OnEnable clears the path, so nothing is drawn
 * until StartMoving runs again.
 */
using UnityEngine;
using System.Collections.Generic;

public class WitnessStartChip : MonoBehaviour
{
    public LineRenderer activeLineRenderer;            // For the interactive line that follows the cursor
    public LineRenderer activeLineRendererEndPiece;
    public LineRenderer hiddenLineRenderer;
    public WitnessAnchorChip startAnchor;              // Starting point for the path

    private WitnessAnchorChip currentAnchor;
    private ProjectTextureToCamera _reproject;



    [Header("Line Settings")]
    [SerializeField] private float lineWidth = 0.1f;
    [SerializeField] private Material lineMaterial;
    [SerializeField] private int gameboyLayerIndex;
    [SerializeField] private Gradient guideLineColour;


    /// <summary>
    /// Links already drawn, stored in normalised order so that A to B and B to A count as one link.
    /// </summary>
    private HashSet<(WitnessAnchorChip, WitnessAnchorChip)> drawnEdges = new();


    /// <summary>
    /// Anchors in the order they were visited; the last entry is the current anchor.
    /// </summary>
    private List<WitnessAnchorChip> pathHistory;
    public void Awake()
    {
        pathHistory = new();
        _reproject = FindAnyObjectByType<ProjectTextureToCamera>();

        // With no start anchor, no guide lines are built, but the path list still exists for
        // OnEnable.
        if (startAnchor == null)
        {
            Debug.LogError("WitnessLineGraphBuilder: No start anchor assigned.");
            return;
        }

        BuildWithBFS();
    }
    public void OnEnable()
    {
        currentAnchor = null;
        pathHistory.Clear();
    }
    /// <summary>
    /// The visited set makes each anchor get queued once. Every link of a dequeued anchor is still
    /// considered, so links between anchors that were already visited are drawn too.
    /// </summary>
    private void BuildWithBFS()
    {
        Queue<WitnessAnchorChip> queue = new();
        HashSet<WitnessAnchorChip> visited = new();

        queue.Enqueue(startAnchor);
        visited.Add(startAnchor);

        while (queue.Count > 0)
        {
            WitnessAnchorChip current = queue.Dequeue();

            foreach (var neighbor in GetNeighbors(current))
            {
                if (neighbor == null) continue;

                var edge = NormalizeEdge(current, neighbor);
                if (!drawnEdges.Contains(edge))
                {
                    drawnEdges.Add(edge);
                    CreateLine(current, neighbor);
                }

                if (!visited.Contains(neighbor))
                {
                    visited.Add(neighbor);
                    queue.Enqueue(neighbor);
                }
            }
        }
    }
    /// <summary>
    /// Ordering by instance ID gives the same tuple whichever end is passed first.
    /// </summary>
    private (WitnessAnchorChip, WitnessAnchorChip) NormalizeEdge(WitnessAnchorChip a, WitnessAnchorChip b)
    {
        // Ensure A,B order is consistent (e.g., based on InstanceID)
        return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
    }
    private void CreateLine(WitnessAnchorChip a, WitnessAnchorChip b)
    {
        // Create new line GameObject
        GameObject lineObj = new GameObject($"Line_{a.name}_{b.name}");
        lineObj.transform.SetParent(this.transform);

        // Add and configure LineRenderer
        lineObj.layer = gameboyLayerIndex;
        LineRenderer lr = lineObj.AddComponent<LineRenderer>();
        lr.useWorldSpace = false;
        lr.colorGradient = guideLineColour;

        lr.positionCount = 2;
        // The lower sorting order draws guide lines behind the active line.
        lr.sortingOrder = -3; // Ensure it is behind the active line renderer
        lr.startWidth = lineWidth;
        lr.endWidth = lineWidth;
        lr.numCapVertices = 8; // For rounded ends
        if (lineMaterial != null)
        {
            lr.material = lineMaterial;
        }
        lr.SetPosition(0, a.transform.position);
        lr.SetPosition(1, b.transform.position);
    }

    private IEnumerable<WitnessAnchorChip> GetNeighbors(WitnessAnchorChip a)
    {
        yield return a.upAnchor;
        yield return a.downAnchor;
        yield return a.leftAnchor;
        yield return a.rightAnchor;
    }

    public void StartMoving()
    {
        currentAnchor = startAnchor;
        pathHistory.Clear();
        pathHistory.Add(startAnchor);
    }

    /// <summary>
    /// Moving to the anchor just before the current one pops the last entry instead of adding one.
    /// Example: a path S, A, B followed by chip A becomes S, A. Any other anchor is appended, even
    /// if it is already in the path. Popping needs two entries, so the start anchor is never
    /// removed.
    /// </summary>
    public void UpdatePathHistory(WitnessAnchorChip chip)
    {
        // Check for backtracking: if going to the previous anchor
        if (pathHistory.Count >= 2 && chip == pathHistory[pathHistory.Count - 2])
        {
            pathHistory.RemoveAt(pathHistory.Count - 1);
            currentAnchor = pathHistory[pathHistory.Count - 1];
            return;
        }
        else
        {
            currentAnchor = chip;
        }

        

        pathHistory.Add(currentAnchor);
    }
    public void Update()
    {
        // Stays idle until StartMoving sets a current anchor.
        if (currentAnchor == null)
            return;

        Vector2 cursorWorldPos = _reproject.ReprojectPosition(new Vector2(GameMenuManager.Singleton.GetCursorPosition().x, GameMenuManager.Singleton.GetCursorPosition().y));

        // The end point starts on the current anchor and follows the cursor only along an axis
        // with a link in that direction. The four checks run in turn and each reads currentAnchor
        // afresh, so one frame can advance more than one step.
        Vector3 calculatedCursorWorldPos = new Vector3(currentAnchor.transform.position.x, currentAnchor.transform.position.y, 0);

        // Move towards any valid direction
        if (currentAnchor.upAnchor != null && cursorWorldPos.y > currentAnchor.transform.position.y)
        {
            calculatedCursorWorldPos.y = cursorWorldPos.y;
            if (cursorWorldPos.y >= currentAnchor.upAnchor.transform.position.y)
            {
                UpdatePathHistory(currentAnchor.upAnchor);
            }
        }
        if (currentAnchor.downAnchor != null && cursorWorldPos.y < currentAnchor.transform.position.y)
        {
            calculatedCursorWorldPos.y = cursorWorldPos.y;
            if (cursorWorldPos.y <= currentAnchor.downAnchor.transform.position.y)
            {
                UpdatePathHistory(currentAnchor.downAnchor);
            }
        }
        if (currentAnchor.rightAnchor != null && cursorWorldPos.x > currentAnchor.transform.position.x)
        {
            calculatedCursorWorldPos.x = cursorWorldPos.x;
            if (cursorWorldPos.x >= currentAnchor.rightAnchor.transform.position.x)
            {
                UpdatePathHistory(currentAnchor.rightAnchor);
            }
        }
        if (currentAnchor.leftAnchor != null && cursorWorldPos.x < currentAnchor.transform.position.x)
        {
            calculatedCursorWorldPos.x = cursorWorldPos.x;
            if (cursorWorldPos.x <= currentAnchor.leftAnchor.transform.position.x)
            {
                UpdatePathHistory(currentAnchor.leftAnchor);
            }
        }

        // The active line passes through every anchor in the path, with z flattened to 0.
        activeLineRenderer.positionCount = pathHistory.Count;
        for (int i = 0; i < pathHistory.Count; i++)
        {
            Vector3 pos = pathHistory[i].transform.position;
            pos.z = 0;
            activeLineRenderer.SetPosition(i, pos);
        }

        activeLineRendererEndPiece.positionCount = 2;
        
        // The end piece joins the last anchor to the constrained cursor point.
        if (pathHistory.Count > 0)
        {
            activeLineRendererEndPiece.SetPosition(0, pathHistory[pathHistory.Count - 1].transform.position);
        }
        else
        {
            activeLineRendererEndPiece.SetPosition(0, calculatedCursorWorldPos);
        }

        activeLineRendererEndPiece.SetPosition(1, calculatedCursorWorldPos);

    }


}
