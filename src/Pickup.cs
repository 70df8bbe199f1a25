using UnityEngine;
using Unity.VisualScripting;

/// <summary>
/// A draggable piece that follows the cursor, swings while moving, can snap between two end points,
/// sorts its sprite by height and casts a shadow copy of its sprite.
/// </summary>
public class Pickup : MonoBehaviour
{
    public int index;
    public int secondaryIndex;
    //A pickup can have doesSwing set to false, if you don't want it to swing while being dragged.
    public bool doesSwing = true;

    private float rotationTracked = 0;

    public bool canMoveAfterStageWin;
    public bool rotateOnIncorrectPlace;
    private Vector3 lastPosition;
    private bool held;
    public bool lockable;
    public bool spriteAlwaysBelow;
    [HideInInspector] public LockSpot attachedLockSpot;
    private Transform shadowTransform;
    //inactive means the script disables itself on Start().
    public bool inactive;
    public bool gravity;

    //Locked on an axis.
    public bool disableXAxis;
    public bool disableYAxis;
    //You can have a pickup that can exist freely between 2 bounds, but has features to spring towards the 2 ends.
    public bool snapsBetweenMinAndMaxBounds;
    public string snapMinSound;
    public string snapMaxSound;
    //limits pickups between the bounds. These are usually setup in the scene.
    public bool limitByBounds;
    public Vector2 boundsMin;
    public Vector2 boundsMax;
    private Vector3 initalOnGrabCursorPosition;
    public bool snappingTargetTowardsMin;
    private bool movingToSnappingTarget;
    private Vector2 snappingTarget;
    [HideInInspector] public int sortingOrder;
    [HideInInspector] public Vector3 springVelocity;
    //The size of the pickup's combined colliders, measured without rotation.
    [HideInInspector] public float boundsWidth, boundsHeight;
    private Vector3 newRotPos, lastRotPos;
    private float scaleLerpTracked = 0;
    [HideInInspector] public Quaternion incorrectPlacementRotation;
    private void Awake()
    {
        scaleLerpTracked = 0;
        springVelocity = Vector3.zero;
        // Measured in Awake, before Start can move the pickup, so the size reflects its unrotated
        // shape.
        RecalculateColliderBounds();
    }
    private void RecalculateColliderBounds()
    {
        //Sets the rotation to identity to measure the colliders, then restores the prior rotation afterwards.
        Collider2D[] colliders = GetComponentsInChildren<Collider2D>(true);
        // With no colliders both sizes stay 0 instead of reading a missing first element.
        if (colliders == null || colliders.Length == 0)
        {
            boundsWidth = 0f;
            boundsHeight = 0f;
            return;
        }

        Quaternion oldRotation = transform.rotation;
        transform.rotation = Quaternion.identity;
        // Physics caches collider bounds, so a sync is needed after each rotation change or the
        // bounds would still reflect the old rotation.
        Physics2D.SyncTransforms();

        //start with the first collider bounds
        Bounds combined = colliders[0].bounds;

        //encapsulate the rest
        for (int i = 1; i < colliders.Length; i++)
            combined.Encapsulate(colliders[i].bounds);

        boundsWidth = combined.size.x;
        boundsHeight = combined.size.y;

        transform.rotation = oldRotation;
        Physics2D.SyncTransforms();
    }

    private void Start()
    {
        // Axis locks run before the snap placement below, so an axis-locked snapping pickup starts
        // on its own line.
        if(disableXAxis)
        {
            //Set the bounds to be the same position, so that they can still be dragged back+forth in the Y axis, but not interpolate at all in the X axis.
            boundsMin.x = transform.position.x;
            boundsMax.x = transform.position.x;
        }
        if (disableYAxis)
        {
            boundsMin.y = transform.position.y;
            boundsMax.y = transform.position.y;
        }
        // Starts at the end it snaps away from: when snappingTargetTowardsMin is true it sits at
        // boundsMax first.
        if (snapsBetweenMinAndMaxBounds)
        {
            if (snappingTargetTowardsMin)
            {
                transform.position = boundsMin;
            }
            else
            {
                transform.position = boundsMax;
            }
        }
        // The container is always created and parented, even when no shadow is set up;
        // shadowTransform stays null then and the shadow code in Update is skipped.
        GameObject shadowContainer = new GameObject();
        shadowContainer.transform.parent = transform;
        if (GetComponent<SpriteRenderer>() != null && castShadow)
        {
            shadowTransform = shadowContainer.transform;
            shadowTransform.AddComponent<SpriteRenderer>().color = Utility.instance.shadowColour;
            shadowTransform.GetComponent<SpriteRenderer>().sortingOrder = Utility.instance.shadowSpriteRenderLayer;
            shadowTransform.GetComponent<SpriteRenderer>().sprite = GetComponent<SpriteRenderer>().sprite;
            //shadow distance from pickup is what specifies how grounded and above the floor the pickup is supposed to be.
            shadowTransform.position = transform.position + Vector3.down * Utility.instance.shadowDistanceFromPickupY + Vector3.right * Utility.instance.shadowDistanceFromPickupX;
        }
        if (inactive)
        {
            // Disabling stops Update and LateUpdate, but the rest of Start still runs, so gravity
            // is still set up.
            enabled = false;
        }
        if (gravity)
        {
            //add a 2D rigidbody if you're going to subject a pickup to gravity.
            gameObject.AddComponent<Rigidbody2D>();
            // Freezing rotation keeps a falling pickup upright; SetHeld also resets rotation when
            // it is dropped.
            GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeRotation;
            GetComponent<Rigidbody2D>().interpolation = RigidbodyInterpolation2D.Interpolate;
            GetComponent<Rigidbody2D>().collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }
    }
    public void UpdateMovingSurfaceParenting()
    {
        //Parent to the lock spot when it sits inside a pickup, otherwise to its moving surface, otherwise to the room container.
        if (attachedLockSpot == null)
        {
            return;
        }
        MovingSurface movingSurface = attachedLockSpot.GetComponentInParent<MovingSurface>();
        // A lock spot inside another pickup wins over a moving surface, so the locked piece moves
        // and rotates with that pickup.
        if (attachedLockSpot.GetComponentInParent<Pickup>())
        {
            transform.parent = attachedLockSpot.transform;
        }
        else if(movingSurface != null)
        {
            transform.parent = movingSurface.transform;
        }
        else
        {
            // Assumes the current room coordinate is in the grid dictionary and its object is
            // loaded, otherwise this throws.
            transform.parent = GridManager.Singleton.gridDictionary[GridManager.Singleton.currentRoomCoordinate].loadedObject.transform;
        }
    }

    public void SetHeld(bool held)
    {
        //Detaches the attachedLockSpot.
        attachedLockSpot = null;
        //Play a putdown sound, unless there isn't one.
        if (this.held && !held && putdownSound != "")
        {
            AudioManager.Singleton.Play(putdownSound, Vector3.zero, 1, pitchScale);
        }

        //Play pickup sound when you pick it up, if it has one.
        if (!this.held & held)
        {
            if(pickupSound != "")
            {
                AudioManager.Singleton.Play(pickupSound, Vector3.zero, 1, pitchScale);
            }
            //Track the initial position of the cursor when it was grabbed.
            initalOnGrabCursorPosition = GameMenuManager.Singleton.GetRealCursorPosition();
            //Reparent the pickup to the room container.
            transform.parent = GridManager.Singleton.gridDictionary[GridManager.Singleton.currentRoomCoordinate].loadedObject.transform;
        }

        this.held = held;

        //Disable the rigidbody simulation while the pickup is being held.
        if (!gravity)
        {
            return;
        }
        if(held)
        {
            // Without a rigidbody, added only when gravity was set in Start, these calls would
            // throw, hence the early return above.
            GetComponent<Rigidbody2D>().simulated = false;
        }
        else
        {
            GetComponent<Rigidbody2D>().simulated = true;
            //reset vertical velocity.
            GetComponent<Rigidbody2D>().linearVelocityY = 0;
            transform.rotation = Quaternion.identity;
        }
    }

    Vector3 ExponentialSmooth(
    Vector3 current,
    Vector3 target,
    ref Vector3 velocity,
    float smoothTime)
    {
        // Converts smoothTime into a per-frame factor
        float t = 1f - Mathf.Exp(-Time.deltaTime / smoothTime);

        Vector3 newPos = Vector3.Lerp(current, target, t);

        // A zero deltaTime would divide by zero here.
        velocity = (newPos - current) / Time.deltaTime;

        return newPos;
    }
    public void Move(Vector2 target)
    {
        //Find target position
        Vector3 targetPosition = new Vector3(target.x, target.y, transform.position.z);
        //get cursor position.
        Vector3 cursorPosition = GameMenuManager.Singleton.GetRealCursorPosition();
        if (disableXAxis)
        {
            //Lock the X of everything to the current position.
            targetPosition.x = transform.position.x;
            cursorPosition.x = transform.position.x;
            // The grab point is locked too, so snap distances are measured only along the free
            // axis.
            initalOnGrabCursorPosition.x = transform.position.x;
        }
        if (disableYAxis)
        {
            targetPosition.y = transform.position.y;
            cursorPosition.y = transform.position.y;
            initalOnGrabCursorPosition.y = transform.position.y;
        }


        if (snapsBetweenMinAndMaxBounds)
        {
            //Once the cursor has been pulled far enough from where it grabbed, towards the other end, release the pickup and snap it to that end.
            float distance = Vector3.Distance(initalOnGrabCursorPosition, cursorPosition);
            Vector3 SnappingTarget = boundsMin;
            if (snappingTargetTowardsMin)
            {
                // The target is the end opposite the one the flag points at: with
                // snappingTargetTowardsMin true the pull must head to boundsMax.
                SnappingTarget = boundsMax;
            }
            // The threshold scales with the track length: with a factor of 0.3 and ends 10 apart,
            // the cursor must move over 3 units.
            float vectorDrawPullThreshold = Utility.instance.pickupDrawPullDistanceRequired * Vector3.Distance(boundsMin, boundsMax);
            // The second test requires the cursor to be nearer the target end than where it
            // grabbed, so pulling the other way never snaps.
            if (distance > vectorDrawPullThreshold && Vector3.Distance(cursorPosition, SnappingTarget) < Vector3.Distance(initalOnGrabCursorPosition, SnappingTarget))
            {
                //Force release
                SetHeld(false);
                PickupManager.Singleton.targetPickup = null;
                movingToSnappingTarget = true;
                snappingTarget = SnappingTarget;
                // The flag is flipped after choosing the target, so the next grab pulls back
                // toward the end just left.
                snappingTargetTowardsMin = !snappingTargetTowardsMin;
                if (snappingTargetTowardsMin)
                {
                    AudioManager.Singleton.Play(snapMinSound, Vector3.zero, 1, 1);
                }
                else
                {
                    AudioManager.Singleton.Play(snapMaxSound, Vector3.zero, 1, 1);
                }
            }

            //Change the target position to the initial grabbed cursor position 
            Vector3 pullVelocity = cursorPosition - initalOnGrabCursorPosition;
            targetPosition = Vector3.SmoothDamp(initalOnGrabCursorPosition, cursorPosition, ref pullVelocity, Utility.instance.pickupDrawPullLerchFactor, Mathf.Infinity, Time.deltaTime);
        }

        // Overwrites the smoothed target above; from here on targetPosition serves only as the
        // velocity output of ExponentialSmooth, and the pickup chases the raw cursor.
        targetPosition = new Vector3(cursorPosition.x, cursorPosition.y, transform.position.z) - transform.position;
        transform.position = ExponentialSmooth(transform.position, cursorPosition, ref targetPosition, Utility.instance.pickupMoveToMouseLerpT);


        //Keep the position of the pickup within the bounds, if one is warranted.
        if (limitByBounds)
        {
            //Allow the min and max bounds to be entered the wrong way round.
            float minX = boundsMin.x;
            float maxX = boundsMax.x;
            float minY = boundsMin.y;
            float maxY = boundsMax.y;
            // Swaps per axis so a reversed min and max still clamp correctly.
            if (boundsMin.x > boundsMax.x)
            {
                minX = boundsMax.x;
                maxX = boundsMin.x;
            }
            if (boundsMin.y > boundsMax.y)
            {
                minY = boundsMax.y;
                maxY = boundsMin.y;
            }


            //Clamp the new X value if it isn't within the right Bounds, unless the X axis is locked.
            //Same for Y.
            float clampedX = transform.position.x;
            float clampedY = transform.position.y;

            // A locked axis is skipped because its position already equals both bounds.
            if (transform.position.x > maxX && !disableXAxis)
            {
                clampedX = maxX;
            }
            else if (transform.position.x < minX && !disableXAxis)
            {
                clampedX = minX;
            }

            if (transform.position.y > maxY && !disableYAxis)
            {
                clampedY = maxY;
            }
            else if (transform.position.y < minY && !disableYAxis)
            {
                clampedY = minY;
            }

            transform.position = new Vector3(clampedX, clampedY, transform.position.z);
        }


        //for their swing, rotate against the horizontal movement, like a pendulum.
        float desiredRotation = Mathf.Clamp(-(newRotPos - lastRotPos).x * Utility.instance.pickupSwingFactor, -Utility.instance.pickupSwingLimit, Utility.instance.pickupSwingLimit);
        rotationTracked = Mathf.Lerp(rotationTracked, desiredRotation, Time.deltaTime * rotateSmooth);


        if (doesSwing)
        {
            transform.rotation = Quaternion.Euler(0, 0, rotationTracked);
        }
        SortSpriteLayerByY(GetMovingSurfaceOffset());
    }
    public void FixedUpdate()
    {
        // Records one physics step of movement for the swing in Move.
        lastRotPos = newRotPos;
        newRotPos = transform.position;
    }
    public int GetMovingSurfaceOffset()
    {
        int zOffset = 0;
        MovingSurface parentMovingSurface = gameObject.GetComponentInParent<MovingSurface>(true);
        if (parentMovingSurface != null)
        {
            // Each moving surface layer shifts its pickups' sorting by a fixed step so they stack
            // above lower surfaces.
            zOffset = parentMovingSurface.surfaceZSortingLayer * Utility.instance.movingSurfaceSortingOffset;
        }

        return zOffset;
    }

    private void Update()
    {
        //Move towards the snapping target after a snap release.
        if (movingToSnappingTarget)
        {
            float distance = Vector3.Distance(transform.position, snappingTarget);

            // Smooth approach
            if (distance > 1)
            {
                float approachSpeed = Utility.instance.pickupSnapToTargetSpeed;
                transform.position = Vector3.MoveTowards(transform.position, snappingTarget, approachSpeed * Time.deltaTime);
            }
            else
            {
                // Lerp to reduce jitter
                float smoothTime = 10f;
                transform.position = Vector3.Lerp(transform.position, snappingTarget, smoothTime * Time.deltaTime);
            }

            // Disable once we are close enough to the target position
            if (distance < 0.01f)
            {
                transform.position = snappingTarget;
                movingToSnappingTarget = false;
            }
        }

        //Shadow logic
        if (shadowTransform == null || GetComponent<SpriteRenderer>() == null)
        {
            return;
        }
        if (!held)
        {
            shadowTransform.gameObject.SetActive(true);
            if (attachedLockSpot != null)
            {
                shadowTransform.GetComponent<SpriteRenderer>().color = Utility.instance.shadowColourLocked;
                // Half the usual offset makes a locked pickup look closer to the ground.
                shadowTransform.position = transform.position + Vector3.down * (Utility.instance.shadowDistanceFromPickupY * 0.5f) + Vector3.right * (Utility.instance.shadowDistanceFromPickupX * 0.5f);
            }
            else
            {
                shadowTransform.position = transform.position + Vector3.down * Utility.instance.shadowDistanceFromPickupY + Vector3.right * Utility.instance.shadowDistanceFromPickupX;
                shadowTransform.GetComponent<SpriteRenderer>().color = Utility.instance.shadowColour;
            }
            Pickup attachedLockSpotPickup = null;
            if(attachedLockSpot != null)
            {
                attachedLockSpotPickup = attachedLockSpot.GetComponentInParent<Pickup>();
            }
            if (attachedLockSpotPickup == null)
            {
                //Rotate towards the incorrect placement rotation when unlocked.
                if (attachedLockSpot == null)
                {
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, incorrectPlacementRotation,
                    Utility.instance.rotateOnIncorrectPlaceStrength * Time.deltaTime);
                }
                if (attachedLockSpot != null && shadowTransform != null)
                {
                    //Leave the base Sprite sorting order, but increment it according to the lock spot's sorting.
                    sortingOrder = attachedLockSpot.pickupZSorting + 1 + GetMovingSurfaceOffset();
                    GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
                }
                else if (lastPosition != transform.position)
                {
                    SortSpriteLayerByY(GetMovingSurfaceOffset());
                }
            }
            else
            {
                //If the lock spot belongs to another pickup, match its rotation and sort above it.
                transform.rotation = attachedLockSpotPickup.transform.rotation;
                sortingOrder = attachedLockSpotPickup.sortingOrder + attachedLockSpot.pickupZSorting + 1 + GetMovingSurfaceOffset();
                GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
            }
            lastPosition = transform.position;
        }
        else
        {
            //Gentle sorting when pickup is dragged.
            shadowTransform.gameObject.SetActive(false);
            sortingOrder = Utility.instance.pickupSpriteLayerWhenHeld;
            GetComponent<SpriteRenderer>().sortingOrder = sortingOrder;
        }
        shadowTransform.transform.rotation = transform.rotation;
    }
    private void LateUpdate()
    {
        Pickup attachedLockPickup = null;
        if (attachedLockSpot != null)
        {
            attachedLockPickup = attachedLockSpot.GetComponentInParent<Pickup>();
            if (attachedLockPickup != null)
            {
                //Sort above the pickup that owns the lock spot.
                sortingOrder = attachedLockPickup.sortingOrder + attachedLockSpot.pickupZSorting + 3 + GetMovingSurfaceOffset();
            }
        }
        if (held && lockable)
        {
            scaleLerpTracked += Time.deltaTime * Utility.instance.pickupScaleSpeed;
        }
        else
        {
            scaleLerpTracked -= Time.deltaTime * Utility.instance.pickupScaleSpeed;
        }
        scaleLerpTracked = Mathf.Clamp(scaleLerpTracked, 0, 1);
        // Grows to 103% while a lockable pickup is held, and shrinks back at the same rate when
        // dropped.
        transform.localScale = Vector3.Lerp(new Vector3(1, 1, 1), new Vector3(1.03f, 1.03f, 1), scaleLerpTracked);
        //keep within camera bounds.
        if (held)
        {
            transform.position = Camera.main.GetComponent<CameraMovement>().ClampPositionToCameraBounds(transform.position);
        }
        //Keep sprite always above shadow, unless locked into another pickup that is not snapping or axis-locked.
        if (attachedLockPickup == null || (attachedLockPickup != null && (attachedLockPickup.movingToSnappingTarget || attachedLockPickup.disableXAxis || attachedLockPickup.disableYAxis)))
        {
            if (shadowTransform != null && shadowTransform.GetComponent < SpriteRenderer>() != null)
            {
                shadowTransform.GetComponent<SpriteRenderer>().sortingOrder = sortingOrder - 1;
            }
        }
        else if (shadowTransform != null)
        {
            shadowTransform.GetComponent<SpriteRenderer>().sortingOrder = -999;
        }

        SpriteRenderer mySprite = GetComponent<SpriteRenderer>();
        if(mySprite != null)
        {
            // Written last each frame, so the sortingOrder worked out in Move, Update and above is
            // the one that is drawn.
            mySprite.sortingOrder = sortingOrder;
        }
    }

    public void SortSpriteLayerByY(int zOffset)
    {
        //Don't run if it doesn't have a spriteRenderer, because there would be nothing to sort.
        if (GetComponent<SpriteRenderer>() == null)
        {
            return;
        }
        //Inactive pickups get the sort order set to 0.
        if (inactive)
        {
            sortingOrder = 0;
            return;
        }

        //so this is the relative position that acts as an offset, compared to the camera.
        int sortOrder = Utility.instance.pickupSpriteLayerSortingBase - Mathf.RoundToInt((transform.position.y - Camera.main.transform.position.y) * 2) + zOffset;

        //based on other pickup conditions, adjust the sorting order as desired.
        if (spriteAlwaysBelow)
        {
            // Such pickups keep only the moving-surface offset, placing them under the
            // height-sorted ones.
            sortOrder = zOffset;
        }
        else if (held)
        {
            //when held, make sure it's not draw under moving surfaces or geometry in the scene
            sortOrder = Utility.instance.pickupSpriteLayerWhenHeld;
        }
        sortingOrder = sortOrder;
    }
    public string pickupSound = "";
    public string putdownSound = "";

    /// <summary>
    /// Sent to AudioManager with the pickup and putdown sounds; the range limits it to 0.5 to 1.5.
    /// </summary>
    [Range(0.5f, 1.5f)]
    public float pitchScale = 1;
    //swing interpolation smooth
    float rotateSmooth = 2f;
    //shadows
    public bool castShadow = true;
}
