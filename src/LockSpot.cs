using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A slot that holds either one pickup, pulled in by a spring, or a stack of parented pickups with
/// no spring.
/// </summary>
public class LockSpot : MonoBehaviour
{

    // Attributes.
    public Pickup attachedPickup;
    /// <summary>
    /// Refilled in Start from the child pickups when the slot accepts several.
    /// </summary>
    [HideInInspector] public List<Pickup> multipleAttachedPickups;
    public bool acceptsMultiplePickups;
    public int multiplePickupCapacity = 99;
    bool performAttraction = false;
    public bool onlyAcceptSpecificPickups;
    public bool lockPickupToPosition = true;
    public bool disableWhenParentUnlocked;
    public int[] pickupIndiciesToAccept;
    public int pickupZSorting;
    public bool cannotBeUnlocked;
    public string soundReference;

    Vector3 _previousPos;

    [HideInInspector] public bool translatePickupDirectly;

    // Functions.
    private void Start()
    {

        translatePickupDirectly = false;
        // Start replaces the list, dropping anything added to it earlier.
        multipleAttachedPickups = new List<Pickup>();

        // Set z offset to default.
        transform.position = new Vector3(transform.position.x, transform.position.y, 0);

        if (acceptsMultiplePickups == true)
        {

            Pickup[] containerElements = GetComponentsInChildren<Pickup>();
            for (int i = 0; i < containerElements.Length; i++)
            {

                // Pickups that start as children count against multiplePickupCapacity.
                containerElements[i].attachedLockSpot = this;
                multipleAttachedPickups.Add(containerElements[i]);

            }

        }

    }

    public bool AtCapacity()
    {

        return multipleAttachedPickups.Count >= multiplePickupCapacity;

    }

    public bool Attach(Pickup pickup, bool translatePickupDirectly = false)
    {

        // Stored on the slot and read every frame by LateUpdate. When true, the pickup snaps into
        // place instead of springing.
        this.translatePickupDirectly = translatePickupDirectly;

        // We need to check if this lockspot only accepts specific pickups by checking if the passed in pickup index
        // matches that in our list.
        if (onlyAcceptSpecificPickups == true)
        {

            bool validIndex = false;

            // Any single match is enough.
            for (int i = 0; i < pickupIndiciesToAccept.Length; i++)
            {

                if (pickupIndiciesToAccept[i] == pickup.index)
                {
                    
                    validIndex = true;

                }

            }
            
            if(validIndex == false)
            {

                // The index did not match any valid ones in our list.
                return false;

            }
            
        }

        // With disableWhenParentUnlocked set, a Pickup must exist among this slot's parents, and
        // that pickup must be sitting in a slot. Direct attaches skip this check.
        if (disableWhenParentUnlocked == true && GetComponentInParent<Pickup>().attachedLockSpot == null && translatePickupDirectly == false)
        {

            // We should not happen at all, unless for some reason the parent lockspot failed to evaluate.
            return false;

        }

        // Check if we already have pickups in our lock spot, and if it accepts multiple pickups.
        if (attachedPickup != null && acceptsMultiplePickups == false)
        {

            return false;

        }

        // Decide if we have stacking pickups.
        if(acceptsMultiplePickups == true)
        {

            // Check capacity first before removing it from the grid.
            if (multipleAttachedPickups.Count < multiplePickupCapacity)
            {
                
                // The stacking path only parents the pickup. It starts no spring, evaluates no
                // events and leaves the colliders alone.
                pickup.attachedLockSpot = this;
                pickup.transform.parent = transform;
                multipleAttachedPickups.Add(pickup);

            }
            else
            {

                return false;

            }

        }
        else
        {

            attachedPickup = pickup;
            attachedPickup.attachedLockSpot = this;
            // Snaps the pickup upright.
            attachedPickup.transform.rotation = Quaternion.Euler(0, 0, 0);

            performAttraction = true;

            // zero our velocity for the spring pull. Do this to prevent constant jitter.
            attachedPickup.springVelocity = Vector3.zero;

            // If we are directly attaching (not by pressing down the mouse) we do not need to update these values as no objects have moved.
            if (!translatePickupDirectly)
            {

                // Fires event checks on every attach made by the player.
                LockSpotUpdated_Event.EvaluateAllEvents();
				
            }

            // Disable the colliders to make the player understand it cannot be unlocked.
            if (cannotBeUnlocked == true)
            {

                // This turns off every Collider2D on this object, so the pickup cannot be taken
                // back out.
                foreach(var c in GetComponents<Collider2D>())
                {

                    c.enabled = false;

                }

            }

        }

        return true;

    }

    private void LateUpdate()
    {

        // The target is the slot's position flattened to z 0.
        Vector3 desiredPosition = transform.position;
        desiredPosition.z = 0;

        if (attachedPickup != null)
        {

            // If the slot has moved since last frame, the spring stops, and the pickup then snaps
            // to the slot every frame.
            if (_previousPos != transform.position)
            {

                performAttraction = false;

            }

            // Should we move our attached pickup?
            if (performAttraction == true && translatePickupDirectly == false)
            {

                // Perform spring pull.
                Vector3 currentPos = attachedPickup.transform.position;
                float dt = Time.deltaTime;
                
                // Spring force.
                Vector3 force = (desiredPosition - currentPos) * Utility.instance.lockSpotSpringStiffness;
                // Velocity is updated before position. Damping is raised to dt * 60 so it acts
                // once per 60 Hz frame. For example, damping 0.9 at dt 1/30 gives 0.81.
                attachedPickup.springVelocity += force * dt;

                // Damping.
                attachedPickup.springVelocity *= Mathf.Pow(Utility.instance.lockSpotSpringDamping, dt * 60f);

                // Update material position.
                currentPos += attachedPickup.springVelocity * dt;
                attachedPickup.transform.position = currentPos;

                // Stop spring when close enough.
                if ((currentPos - desiredPosition).sqrMagnitude < 0.004f
                    && attachedPickup.springVelocity.sqrMagnitude < 0.001f)
                {
                    // Reset position.
                    attachedPickup.transform.position = desiredPosition;
                    // The spring settles once the pickup is within about 0.063 units of the target
                    // and moving slower than about 0.032 per second.
                    performAttraction = false;
                    attachedPickup.springVelocity = Vector3.zero;

                    // Reevaluate level win conditions here (could be shifted elsewhere for efficiency).
                    GridManager.Singleton.EvaluateWinConditions();

                }

            }
            else
            {

                // Once attraction ends, the pickup follows the slot exactly.
                attachedPickup.transform.position = desiredPosition;

            }

        }

        _previousPos = transform.position;

    }

    public void Release(Pickup pickup)
    {

        // Removing a pickup that is not in the list does nothing. The single slot is cleared
        // whichever pickup is passed in.
        multipleAttachedPickups.Remove(pickup);

        if (attachedPickup != null)
        {

            attachedPickup.attachedLockSpot = null;
            attachedPickup = null;

        }

        // Unlike Attach, this always evaluates the events.
        LockSpotUpdated_Event.EvaluateAllEvents();

    }

}
