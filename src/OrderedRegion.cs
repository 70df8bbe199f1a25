/*
 * Lays out the Pickup objects parented under this region along one local axis and decides whether
 * their order matches a solution. Rebuild fills the pickups list with each pickup and its offset
 * from the region's position, using centered fixed slots, a width-packed strip or an evenly spaced
 * strip. It runs on Start, when children change, on mouse hover and exit, and on every frame the
 * manager's target pickup lies inside the collider. Arrange then springs each listed pickup except
 * heldPickup toward its offset in LateUpdate, so the others make room for the hovering one.
 * IsCorrect lazily compares the resting order against correctConfigurations, and
 * ApplyFirstCorrectOrderingDirect bypasses the spring by snapping pickups into the first
 * configuration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OrderedRegion : MonoBehaviour
{
    [Serializable]
    public struct OrderedIndicies
    {
        public int[] indicies;       // sequence to match (primary)
        public int[] secondaryIndicies;
    }

    [Serializable]
    public class PickupNullable
    {
        public Pickup pickup;
        /// <summary>
        /// Measured along the normalized layout axis from the region's own position, so an offset
        /// of 0 puts the pickup at the region's center. In slot mode a null pickup marks an empty
        /// slot.
        /// </summary>
        public float axisOffset;   // center-based coordinate along axis
    }

    [Header("Layout")]
    public bool orderHorizontal = true;   // left->right if true; top->bottom if false
    public float gap = 0.25f;             // world-space gap between items (visual = logical)
    [Tooltip("When reserveSlots == 0, use variable-width packing.")]
    public bool useVariableWidth = true;  // used when reserveSlots == 0 (internal-first “strip” mode)
    /// <summary>
    /// If both orderHorizontal and orderVertical are set, the vertical axis is used (see
    /// IsHorizontal).
    /// </summary>
    public bool orderVertical;

    [Tooltip("If > 0, build fixed slot positions. If 0, use variable-width strip.")]
    public int reserveSlots;

    [HideInInspector] public List<PickupNullable> pickups = new List<PickupNullable>();
    [Header("State")]
    [HideInInspector] public Pickup heldPickup;

    /// <summary>
    /// Span along the axis of each laid-out pickup, keyed by Unity instance ID; cleared and
    /// refilled on every rebuild.
    /// </summary>
    private Dictionary<int, float> widthCache = new Dictionary<int, float>();
    /// <summary>
    /// Set by every rebuild so IsCorrect recomputes once on its next call instead of on every
    /// layout change.
    /// </summary>
    private bool needsIsCorrectRecompute = false;
    private bool _isCorrect = false;
    /// <summary>
    /// Returns the cached result, recomputing it first when a rebuild has happened since the last
    /// call; before any rebuild it returns false.
    /// </summary>
    public bool IsCorrect()
    {
        if (needsIsCorrectRecompute)
        {
            ComputeIsCorrect();
            needsIsCorrectRecompute = false;
        }

        return _isCorrect;
    }
    /// <summary>
    /// Builds the order of resting pickups in list order, skipping empty slots and the held one,
    /// and reports correct only on an exact, equal-length match with some configuration's primary
    /// sequence. Example: indices 2,0,1 match {2,0,1} but not {2,0} or {2,0,1,3}.
    /// </summary>
    private void ComputeIsCorrect()
    {
        _isCorrect = false;

        List<int> currentIndicies = new List<int>();
        for (int i = 0; i < pickups.Count; i++)
        {
            var pn = pickups[i];
            if (pn.pickup == null) continue;
            if (pn.pickup == heldPickup) continue;
            currentIndicies.Add(pn.pickup.index);
        }

        // In slot mode every reserved slot in the list must hold a resting pickup; one empty slot,
        // or one occupied by the held pickup, makes the region incorrect before any sequence is
        // compared.
        if (reserveSlots > 0)
        {
            var maxCheck = Mathf.Min(reserveSlots, pickups.Count);
            for (int i = 0; i < maxCheck; i++)
            {
                var p = pickups[i].pickup;
                if (p == null || p == heldPickup)
                {
                    _isCorrect = false;
                    return;
                }
            }
        }

        // The first matching configuration ends the search; if none match, _isCorrect keeps the
        // false set at the top.
        for (int c = 0; c < correctConfigurations.Length; c++)
        {
            var cfg = correctConfigurations[c].indicies;
            if (cfg == null || cfg.Length != currentIndicies.Count) continue;

            bool matches = true;
            for (int i = 0; i < currentIndicies.Count; i++)
            {
                if (currentIndicies[i] != cfg[i])
                {
                    matches = false;
                    break;
                }
            }

            if (matches)
            {
                _isCorrect = true;
                return;
            }
        }
    }

    public OrderedIndicies[] correctConfigurations; // any matching configuration counts as correct

    private Collider2D _col;

    private void Awake()
    {
        _col = GetComponent<Collider2D>();
    }

    private void Start()
    {
        Rebuild();
    }

    private void OnTransformChildrenChanged()
    {
        Rebuild();
    }

    /// <summary>
    /// Each frame the manager's target pickup becomes heldPickup while its position is inside this
    /// region's collider, and the layout is rebuilt around it. Once it is not inside, heldPickup is
    /// cleared and the layout rebuilt without it. Arrange runs last so the springs use this frame's
    /// layout.
    /// </summary>
    private void LateUpdate()
    {
        bool heldDropped = true;

        var target = PickupManager.Singleton.targetPickup;
        if (target != null && _col != null)
        {
            Vector2 p = target.transform.position;
            if (_col.OverlapPoint(p))
            {
                heldPickup = target;
                Rebuild();
                heldDropped = false;
            }
        }
            
        // heldDropped is false only when the target was found inside the collider this frame.
        if (heldPickup != null && heldDropped)
        {
            heldPickup = null;
            Rebuild();
        }

        Arrange();
    }

    /// <summary>
    /// Immediately places the child pickups in the order of the first correct configuration,
    /// skipping the spring motion, then evaluates the win conditions. Pickups the sequence does not
    /// use keep their relative axis order after the matched ones.
    /// </summary>
    public void ApplyFirstCorrectOrderingDirect()
    {
        if (correctConfigurations == null || correctConfigurations.Length == 0) return;
        var cfg = correctConfigurations[0].indicies;
        if (cfg == null || cfg.Length == 0) return;

        List<Pickup> candidates = new List<Pickup>();
        foreach (Transform ch in transform)
        {
            var p = ch.GetComponentInChildren<Pickup>(false);
            if (p != null && p != heldPickup) candidates.Add(p);
        }
        if (candidates.Count == 0) return;

        // With a LockSpot that only accepts specific pickups, candidates whose index is not in its
        // accepted list are dropped; without one, every candidate stays.
        LockSpot lockSpot = GetComponent<LockSpot>();
        candidates.RemoveAll(p =>
        {
            if (lockSpot == null || !lockSpot.onlyAcceptSpecificPickups) return false;
            foreach (int acceptedIndex in lockSpot.pickupIndiciesToAccept)
                if (acceptedIndex == p.index) return false;
            return true;
        });
        if (candidates.Count == 0) return;

        // The current order along the axis, with sibling order breaking exact ties, decides which
        // of several same-index pickups fills each position.
        candidates.Sort((a, b) =>
        {
            float pa = ProjectOntoAxis(a.transform.position);
            float pb = ProjectOntoAxis(b.transform.position);
            int cmp = pa.CompareTo(pb);
            if (cmp == 0) cmp = a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex());
            return cmp;
        });

        // One FIFO queue per pickup index, filled in axis order, so the pickup of an index lowest
        // along the axis is used first.
        var queues = new Dictionary<int, Queue<Pickup>>();
        foreach (var p in candidates)
        {
            if (!queues.TryGetValue(p.index, out var q))
            {
                q = new Queue<Pickup>();
                queues[p.index] = q;
            }
            q.Enqueue(p);
        }

        // Example: configuration {1,0,1} with candidates in axis order A(0), B(1), C(1), D(2)
        // gives B, A, C, then the unmatched D appended. A wanted index with no remaining pickup is
        // skipped, not left as a gap.
        var ordered = new List<Pickup>(cfg.Length);
        var used = new HashSet<Pickup>();
        for (int i = 0; i < cfg.Length; i++)
        {
            var want = cfg[i];
            if (queues.TryGetValue(want, out var q) && q.Count > 0)
            {
                var chosen = q.Dequeue();
                ordered.Add(chosen);
                used.Add(chosen);
            }
        }
        foreach (var p in candidates) if (!used.Contains(p)) ordered.Add(p);
        if (ordered.Count == 0) return;

        var axis = AxisDir();
        var perp = PerpDir();

        // Moves a pickup straight to its offset on the axis, keeping its own z, and zeroes its
        // spring velocity so Arrange does not carry old momentum past the target.
        void SnapOne(Pickup p, float centerOffset)
        {
            var tr = p.transform;
            Vector3 target = transform.position + (Vector3)(axis * centerOffset + perp * 0f);
            target.z = tr.position.z;
            tr.position = target;
            tr.localRotation = Quaternion.identity;
            p.springVelocity = Vector3.zero;
        }

        if (reserveSlots > 0)
        {
            BuildReservedSlots();

            // Pickups fill the reserved slots in order; any beyond the slot count continue past
            // the last slot at the same spacing. Example: 3 slots with gap 1 sit at -1, 0, 1, edge
            // is 1, and the fourth pickup (i = 3) goes to 1 + (3 - 2) * 1 = 2.
            int take = Mathf.Min(ordered.Count, pickups.Count);
            for (int i = 0; i < take; i++)
            {
                pickups[i].pickup = ordered[i];
                SnapOne(ordered[i], pickups[i].axisOffset);
            }
            float edge = (reserveSlots - 1) * 0.5f * gap;
            for (int i = take; i < ordered.Count; i++)
            {
                float off = edge + (i - (reserveSlots - 1)) * gap; // continues to the right/top of reserved row
                SnapOne(ordered[i], off);
                pickups.Add(new PickupNullable { pickup = ordered[i], axisOffset = off });
            }

            widthCache.Clear();
            foreach (var p in ordered)
                widthCache[p.GetInstanceID()] = GetSpanAlongAxis(p);
        }
        else if (useVariableWidth)
        {
            widthCache.Clear();
            float total = 0f;
            var widths = new float[ordered.Count];
            for (int i = 0; i < ordered.Count; i++)
            {
                float w = GetSpanAlongAxis(ordered[i]);
                widths[i] = w;
                total += w;
                widthCache[ordered[i].GetInstanceID()] = w;
            }
            // Strip length is the sum of spans plus the gaps between neighbours, centered on the
            // region. Example: spans 1 and 2 with gap 0.5 give total 3.5, start -1.75, centers
            // -1.25 and 0.75.
            if (ordered.Count > 1) total += gap * (ordered.Count - 1);

            float start = -0.5f * total;
            pickups.Clear();
            for (int i = 0; i < ordered.Count; i++)
            {
                float center = start + widths[i] * 0.5f;
                pickups.Add(new PickupNullable { pickup = ordered[i], axisOffset = center });
                SnapOne(ordered[i], center);
                start += widths[i];
                if (i < ordered.Count - 1) start += gap;
            }
        }
        else
        {
            // Ignores item sizes: n pickups sit gap apart and centered, e.g. 3 pickups with gap
            // 0.5 at -0.5, 0 and 0.5.
            int n = ordered.Count;
            float length = n > 0 ? gap * (n - 1) : 0f;
            float start = -0.5f * length;
            pickups.Clear();
            for (int i = 0; i < n; i++)
            {
                pickups.Add(new PickupNullable { pickup = ordered[i], axisOffset = start });
                SnapOne(ordered[i], start);
                if (i < n - 1) start += gap;
            }
        }

        // Win evaluation runs here even with a held pickup, unlike the rebuilds, which skip it
        // while one is held.
        needsIsCorrectRecompute = true;
        dirty = false;
        GridManager.Singleton.EvaluateWinConditions();
    }

    /// <summary>
    /// Hover also adopts the manager's target pickup as held, and rebuilds even when there is none.
    /// </summary>
    private void OnMouseOver()
    {
        if (PickupManager.Singleton.targetPickup != null) heldPickup = PickupManager.Singleton.targetPickup;
        Rebuild();
    }

    /// <summary>
    /// Leaving with the mouse clears the held pickup wherever the target is.
    /// </summary>
    private void OnMouseExit()
    {
        heldPickup = null;
        Rebuild();
    }

    private void OnValidate()
    {
        // Keeps the spacing non-negative whenever the inspector value changes.
        gap = Mathf.Max(0f, gap);
    }

    // ───────────────────────────
    // Internals
    // ───────────────────────────

    private bool IsHorizontal() => orderHorizontal && !orderVertical;

    /// <summary>
    /// Uses the region's rotated right or up vector, so a rotated region lays pickups out along its
    /// own axis; with both orderHorizontal and orderVertical set, up is chosen.
    /// </summary>
    private Vector2 AxisDir() => (IsHorizontal() ? (Vector2)transform.right : (Vector2)transform.up).normalized;

    private Vector2 PerpDir() => (IsHorizontal() ? (Vector2)transform.up : (Vector2)transform.right).normalized;

    // Projection helpers
    private float ProjectOntoAxis(Vector3 worldPos) => Vector2.Dot((Vector2)worldPos, AxisDir());

    /// <summary>
    /// Region's own coordinate on the axis. Because offsets run along the same normalized axis, a
    /// slot's absolute coordinate is this value plus its offset (see SlotAxis). ProjectOntoAxis
    /// reads only x and y, so z never affects ordering.
    /// </summary>
    private float RegionAxis() => ProjectOntoAxis(transform.position);

    /// <summary>
    /// Inverse of the projection: starts at the region position and moves by the difference between
    /// the given axis coordinate and the region's own, plus an optional perpendicular amount.
    /// </summary>
    private Vector3 FromAxisCoords(float axisCoord, float cross = 0f)
    {
        // reconstruct world point from axis/perp coords
        return (Vector3)((Vector2)transform.position
                       + AxisDir() * (axisCoord - RegionAxis())
                       + PerpDir() * cross);
    }

    private float SlotAxis(int i)
    {
        return RegionAxis() + pickups[i].axisOffset;
    }

    /// <summary>
    /// Replaces the list with reserveSlots empty slots spaced gap apart and centered on the region.
    /// Example: 4 slots with gap 0.5 get offsets -0.75, -0.25, 0.25, 0.75.
    /// </summary>
    private void BuildReservedSlots()
    {
        if (reserveSlots <= 0) { pickups.Clear(); return; }

        int n = Mathf.Max(0, reserveSlots);
        float firstSlotOffset = (n > 0) ? (-(n - 1) * 0.5f * gap) : 0f; // centered along axis
        pickups.Clear();
        pickups.Capacity = n;
        for (int i = 0; i < n; i++)
        {
            float axisOffset = firstSlotOffset + i * gap;
            pickups.Add(new PickupNullable { pickup = null, axisOffset = axisOffset });
        }
    }

    /// <summary>
    /// Puts a pickup into the free reserved slot nearest to it along the axis and returns true;
    /// when every reserved slot is taken it appends an overflow entry past the last slot and
    /// returns false. Distance ties go to the lower slot index because only a strictly smaller
    /// distance replaces the best.
    /// </summary>
    private bool AssignToNearestEmptySlot(Pickup p)
    {
        if (reserveSlots > 0 && pickups.Count >= reserveSlots)
        {
            int best = -1;
            float bestDist = float.PositiveInfinity;

            float axisCoord = ProjectOntoAxis(p.transform.position);

            for (int i = 0; i < reserveSlots; i++)
            {
                if (pickups[i].pickup != null) continue; // occupied
                float dist = Mathf.Abs(axisCoord - SlotAxis(i));
                if (dist < bestDist) { bestDist = dist; best = i; }
            }

            if (best >= 0)
            {
                pickups[best].pickup = p;
                return true;
            }
        }

        // Overflow entries continue one gap at a time past the last reserved slot. Example: 3
        // slots with gap 1 give edge 1; the first overflow (count 3, overflowCount 0) gets offset
        // 2, the next 3.
        int overflowCount = Mathf.Max(0, pickups.Count - reserveSlots);
        float anchorEdge = (reserveSlots > 0) ? ((reserveSlots - 1) * 0.5f * gap) : 0f;
        float off = anchorEdge + gap * (overflowCount + 1);
        pickups.Add(new PickupNullable { pickup = p, axisOffset = off });
        return false;
    }

    /// <summary>
    /// Width of the pickup as seen along the layout axis: the world-space edge vectors of its local
    /// box are projected onto the axis and their absolute lengths added, giving the extent of the
    /// rotated box. Example: a 2 by 1 sprite rotated 90 degrees in a horizontal region has its
    /// right vector pointing up, so spanX is 0 and spanY is 1, width 1.
    /// </summary>
    private float GetSpanAlongAxis(Pickup p)
    {
        if (p == null) return 0f;

        // If Renderer exists, use local bounds and transform axes (handles rotation/scale)
        var rend = p.GetComponentInChildren<Renderer>();
        if (rend != null)
        {
            // Extents are half sizes, hence the doubling below; the box collider's size is already
            // a full size.
            Vector3 e = rend.localBounds.extents; // in object space (local axes)
            var t = p.transform;

            // World-space spans per object axis (lossyScale supports per‑axis scale)
            Vector3 wx = t.right * (e.x * 2f * Mathf.Abs(t.lossyScale.x));
            Vector3 wy = t.up * (e.y * 2f * Mathf.Abs(t.lossyScale.y));

            Vector2 axis = AxisDir();
            float spanX = Mathf.Abs(Vector3.Dot(axis, wx));
            float spanY = Mathf.Abs(Vector3.Dot(axis, wy));
            return spanX + spanY;
        }

        // Fallback: BoxCollider2D (uses its size in local space and the transform’s scale/rotation)
        var box = p.GetComponentInChildren<BoxCollider2D>();
        if (box != null)
        {
            Vector2 s = box.size;
            var t = p.transform;
            Vector3 wx = t.right * (s.x * Mathf.Abs(t.lossyScale.x));
            Vector3 wy = t.up * (s.y * Mathf.Abs(t.lossyScale.y));
            Vector2 axis = AxisDir();
            return Mathf.Abs(Vector3.Dot(axis, wx)) + Mathf.Abs(Vector3.Dot(axis, wy));
        }

        // With neither a Renderer nor a BoxCollider2D the pickup takes no room beyond the gaps.
        return 0f;
    }

    /// <summary>
    /// Computes packed centers for all child pickups plus a held pickup that is not yet a child,
    /// when the lock spot accepts it, so neighbours part to leave space. It only fills the list;
    /// Arrange moves the pickups.
    /// </summary>
    private void RebuildVariableWidth()
    {
        List<Pickup> children = new List<Pickup>();
        foreach (Transform ch in transform)
        {
            var p = ch.GetComponentInChildren<Pickup>(false);
            if (p != null) children.Add(p);
        }

        // A held pickup that is already a child stays in the layout whether or not the lock spot
        // accepts its index.
        if (heldPickup != null && !children.Contains(heldPickup))
        {
            LockSpot lockSpot = GetComponent<LockSpot>();

            bool spotAcceptsHeld = true;

            if (lockSpot != null && lockSpot.onlyAcceptSpecificPickups)
            {
                spotAcceptsHeld = false;
                for (int i = 0; i < lockSpot.pickupIndiciesToAccept.Length; i++)
                {
                    if (heldPickup.index == lockSpot.pickupIndiciesToAccept[i])
                    {
                        spotAcceptsHeld = true;
                        break;
                    }
                }
            }

            if(spotAcceptsHeld)
                children.Add(heldPickup);
        }

        children.Sort((a, b) =>
        {
            float pa = ProjectOntoAxis(a.transform.position);
            float pb = ProjectOntoAxis(b.transform.position);
            int cmp = pa.CompareTo(pb);
            if (cmp == 0) cmp = a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex());
            return cmp;
        });

        int n = children.Count;
        pickups.Clear();
        pickups.Capacity = n;
        widthCache.Clear();

        float total = 0f;
        float[] widths = new float[n];
        for (int i = 0; i < n; i++)
        {
            float w = GetSpanAlongAxis(children[i]);
            widths[i] = w;
            total += w;
            widthCache[children[i].GetInstanceID()] = w;
        }
        if (n > 1) total += gap * (n - 1);
        float start = -0.5f * total;
        for (int i = 0; i < n; i++)
        {
            float center = start + widths[i] * 0.5f;
            pickups.Add(new PickupNullable { pickup = children[i], axisOffset = center });
            start += widths[i];
            if (i < n - 1) start += gap;
        }

        // Skipped while something is held, so win conditions are not evaluated against a layout
        // that includes the hovering pickup.
        if(heldPickup == null)
            GridManager.Singleton.EvaluateWinConditions();

        needsIsCorrectRecompute = true;
        dirty = true;
    }

    /// <summary>
    /// Recomputes the pickups list for the current mode and marks correctness for recomputation; it
    /// never moves a pickup itself.
    /// </summary>
    private void Rebuild()
    {
        var lockSpot = GetComponent<LockSpot>();
        // When the attached LockSpot reports it is at capacity, the previous layout is kept
        // unchanged.
        if (lockSpot != null && lockSpot.AtCapacity()) return;  // lock spot full → skip

        if (reserveSlots > 0)
        {
            BuildReservedSlots();

            List<Pickup> children = new List<Pickup>();
            foreach (Transform ch in transform)
            {
                var p = ch.GetComponentInChildren<Pickup>(false);
                if (p && p != heldPickup) children.Add(p);
            }

            children.Sort((a, b) =>
            {
                float pa = ProjectOntoAxis(a.transform.position);
                float pb = ProjectOntoAxis(b.transform.position);
                int cmp = pa.CompareTo(pb);
                if (cmp == 0) cmp = a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()); // stable
                return cmp;
            });

            // The held pickup is assigned before the resting children, so it claims the slot
            // nearest to it; children then go in axis order, each taking the nearest slot still
            // free.
            if (heldPickup != null)
            {
                bool spotAcceptsHeld = true;

                if(lockSpot != null)
                {
                    if (lockSpot.onlyAcceptSpecificPickups)
                    {
                        spotAcceptsHeld = false;
                        for (int i = 0; i < lockSpot.pickupIndiciesToAccept.Length; i++)
                        {
                            if (heldPickup.index == lockSpot.pickupIndiciesToAccept[i])
                            {
                                spotAcceptsHeld = true;
                                break;
                            }
                        }
                    }
                }

                if (spotAcceptsHeld)
                    AssignToNearestEmptySlot(heldPickup);
            }

            foreach (var p in children)
                AssignToNearestEmptySlot(p);

            widthCache.Clear();
            foreach (var pn in pickups)
                if (pn.pickup != null)
                    widthCache[pn.pickup.GetInstanceID()] = GetSpanAlongAxis(pn.pickup);

            if (heldPickup == null)
                GridManager.Singleton.EvaluateWinConditions();

            needsIsCorrectRecompute = true;
            dirty = true;
            return;
        }

        if (useVariableWidth) { RebuildVariableWidth(); return; }

        // Evenly spaced strip: gathers pickups like the variable-width strip, but centers ignore
        // item size.
        List<Pickup> kids = new List<Pickup>();
        foreach (Transform ch in transform)
        {
            var p = ch.GetComponentInChildren<Pickup>(false);
            if (p != null) kids.Add(p);
        }

        if (heldPickup != null && !kids.Contains(heldPickup))
        {
            lockSpot = GetComponent<LockSpot>();

            bool spotAcceptsHeld = true;

            if (lockSpot != null && lockSpot.onlyAcceptSpecificPickups)
            {
                spotAcceptsHeld = false;
                for (int i = 0; i < lockSpot.pickupIndiciesToAccept.Length; i++)
                {
                    if (heldPickup.index == lockSpot.pickupIndiciesToAccept[i])
                    {
                        spotAcceptsHeld = true;
                        break;
                    }
                }
            }

            if (spotAcceptsHeld)
                kids.Add(heldPickup);
        }

        kids.Sort((a, b) =>
        {
            float pa = ProjectOntoAxis(a.transform.position);
            float pb = ProjectOntoAxis(b.transform.position);
            int cmp = pa.CompareTo(pb);
            if (cmp == 0) cmp = a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex());
            return cmp;
        });

        int n = kids.Count;
        pickups.Clear();
        pickups.Capacity = n;

        float length = n > 0 ? gap * (n - 1) : 0f;
        float start = -0.5f * length;
        for (int i = 0; i < n; i++)
        {
            pickups.Add(new PickupNullable { pickup = kids[i], axisOffset = start });
            if (i < n - 1) start += gap;
        }

        if (heldPickup == null)
            GridManager.Singleton.EvaluateWinConditions();

        needsIsCorrectRecompute = true;
        dirty = true;
    }

    /// <summary>
    /// Moves each listed pickup toward its offset with a damped spring; empty slots and the held
    /// pickup are skipped, so the held one stays where it is put.
    /// </summary>
    private void Arrange()
    {
        if (pickups == null || pickups.Count == 0) return;
        Vector2 axis = AxisDir();
        Vector2 perp = PerpDir();

        for (int i = 0; i < pickups.Count; i++)
        {
            var pn = pickups[i];
            var p = pn.pickup;
            if (p == null) continue;
            if (p == heldPickup) continue;
            var tr = p.transform;

            float cross = 0f;
            Vector3 target = transform.position + (Vector3)(axis * pn.axisOffset + perp * cross);
            target.z = tr.position.z;

            Vector3 deltaDistance = target - tr.position;
            float dt = Time.deltaTime;
            // Velocity gains stiffness times displacement per second. Damping is raised to dt * 60
            // so the same share of velocity is removed per second at any frame rate, e.g. damping
            // 0.9 at 30 fps applies 0.81 once per frame.
            Vector3 springDelta = deltaDistance * Utility.instance.orderRegionSpringStiffness;
            p.springVelocity += springDelta * dt;
            p.springVelocity *= Mathf.Pow(
                Utility.instance.orderRegionSpringDamping,
                dt * 60f);

            Vector3 newPosition = tr.position + p.springVelocity * dt;
            tr.position = newPosition;

            // Snaps exactly onto the target once within 0.02 units and slower than 0.01 units per
            // second (the square roots of the thresholds), ending tiny lingering oscillation.
            if ((newPosition - target).sqrMagnitude < SNAP_POSITION_DISTANCE_SQR_THRESHOLD && p.springVelocity.sqrMagnitude < SNAP_VELOCITY_SQR_THRESHOLD)
            {
                tr.position = target;
                p.springVelocity = Vector3.zero;
            }

            tr.localRotation = Quaternion.identity;
        }

        dirty = false;
    }

    private const float SNAP_POSITION_DISTANCE_SQR_THRESHOLD = 0.0004f;
    private const float SNAP_VELOCITY_SQR_THRESHOLD = 0.0001f;

    private bool dirty = true;
}
