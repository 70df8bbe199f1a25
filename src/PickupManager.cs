using UnityEngine;

/// <summary>
/// Turns the mouse into play: presses the world button under the cursor, and grabs, drags and
/// drops the pieces near it, taking them out of and offering them to lock spots.
/// </summary>
public class PickupManager : MonoBehaviour
{
    public static PickupManager Singleton;

    // The piece being held, or null.
    [HideInInspector] public Pickup targetPickup;

    // A piece could be grabbed at the cursor this frame; read for the cursor state.
    private bool canGrab;

    // One fixed tilt for a piece that asks to be tilted when dropped outside a spot.
    private const float incorrectPlacementTilt = 10f;

    private void Awake()
    {
        Singleton = this;
    }

    // The cursor is the mouse's world position (GetRealCursorPosition), which the software cursor
    // sits on unless overridden; it is current in Update, where GetCursorPosition still holds last
    // frame's position.
    private void Update()
    {
        Vector2 cursor = GameMenuManager.Singleton.GetRealCursorPosition();

        canGrab = false;
        if (targetPickup == null)
        {
            Pickup pickup = FindGrabbablePickup(cursor);
            canGrab = pickup != null;
            if (canGrab && Input.GetMouseButtonDown(0))
            {
                // A piece in a spot is taken out of it first.
                if (pickup.attachedLockSpot != null)
                {
                    pickup.attachedLockSpot.Release(pickup);
                }
                pickup.SetHeld(true);
                targetPickup = pickup;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            ReleaseTargetPickup();
        }

        if (targetPickup != null)
        {
            // Move can let the piece go itself (a snapping piece), clearing targetPickup.
            targetPickup.Move(cursor);
        }

        // The software cursor sits on the held piece and eases back to the mouse once it is let go.
        GameMenuManager.Singleton.SetOverrideCursor(targetPickup != null);
        if (targetPickup != null)
        {
            GameMenuManager.Singleton.SetOverrideCursorPosition(targetPickup.transform.position);
        }
    }

    // Buttons are handled after their own Update, which clears the hover every frame. With none
    // at the cursor, a cursor on a screen whose camera captures world button hits looks at the
    // same place in that camera's view.
    private void LateUpdate()
    {
        Vector2 cursor = GameMenuManager.Singleton.GetRealCursorPosition();
        WorldUIButton button = FindButton(cursor);
        ProjectTextureToCamera screen = button == null ? FindFirstObjectByType<ProjectTextureToCamera>() : null;
        if (screen != null && screen.targetCamera.GetComponent<CaptureWorldUIHitsOnTexture>() != null)
        {
            Bounds surface = screen.surface.bounds;
            if (surface.Contains(new Vector3(cursor.x, cursor.y, surface.center.z)))
            {
                button = FindButton(screen.ReprojectPosition(cursor));
            }
        }

        if (button != null)
        {
            button.Hover();
            button.OnHover();
            if (Input.GetMouseButtonDown(0))
            {
                button.Press();
            }
        }

        if (targetPickup != null)
        {
            GameMenuManager.Singleton.SetCursorState(CursorState.Grabbing);
        }
        else if (button != null || canGrab)
        {
            GameMenuManager.Singleton.SetCursorState(CursorState.Reaching);
        }
        else
        {
            GameMenuManager.Singleton.SetCursorState(CursorState.Pointing);
        }
    }

    private WorldUIButton FindButton(Vector2 point)
    {
        foreach (Collider2D col in Physics2D.OverlapPointAll(point))
        {
            WorldUIButton button = col.GetComponent<WorldUIButton>();
            if (button != null)
            {
                return button;
            }
        }
        return null;
    }

    /// <summary>
    /// The top piece by sortingOrder within pickupInteractionRadius of the cursor that may move. A
    /// piece in a single lock spot is reached only through that spot's collider, so a spot with
    /// its colliders off keeps it; pieces in a stacking spot or row are reached through their own.
    /// </summary>
    private Pickup FindGrabbablePickup(Vector2 cursor)
    {
        Pickup top = null;
        foreach (Collider2D col in Physics2D.OverlapCircleAll(cursor, Utility.instance.pickupInteractionRadius))
        {
            Pickup pickup = col.GetComponent<Pickup>();
            LockSpot spot = col.GetComponent<LockSpot>();
            if (spot != null)
            {
                pickup = spot.attachedPickup;
            }
            else if (pickup != null && pickup.attachedLockSpot != null && !pickup.attachedLockSpot.acceptsMultiplePickups)
            {
                continue;
            }

            if (pickup == null || !pickup.enabled)
            {
                continue;
            }
            if (WinStars.Singleton.GetHasWon() && !pickup.canMoveAfterStageWin)
            {
                continue;
            }
            if (top == null || pickup.sortingOrder > top.sortingOrder)
            {
                top = pickup;
            }
        }
        return top;
    }

    /// <summary>
    /// Lets the held piece go where it is: a lockable piece goes into the first lock spot under it
    /// that accepts it, otherwise it stays and turns to its incorrect placement rotation.
    /// </summary>
    public void ReleaseTargetPickup()
    {
        if (targetPickup == null)
        {
            return;
        }
        Pickup pickup = targetPickup;
        pickup.SetHeld(false);
        targetPickup = null;

        if (pickup.lockable)
        {
            foreach (Collider2D col in Physics2D.OverlapPointAll(pickup.transform.position))
            {
                LockSpot spot = col.GetComponent<LockSpot>();
                // A spot carried by the piece itself is skipped.
                if (spot != null && !spot.transform.IsChildOf(pickup.transform) && spot.Attach(pickup))
                {
                    // A stacking spot has parented the piece to itself already, and rows need it
                    // as their child, so only single spots reparent it.
                    if (!spot.acceptsMultiplePickups)
                    {
                        pickup.UpdateMovingSurfaceParenting();
                    }
                    return;
                }
            }
        }

        pickup.incorrectPlacementRotation = pickup.rotateOnIncorrectPlace ? Quaternion.Euler(0, 0, incorrectPlacementTilt) : Quaternion.identity;
    }
}
