/*
 * Checks each physics step whether the room's lock spots hold a winning arrangement, and can also
 * build that arrangement directly. Each win condition holds cases. EvaluateWinConditions tries the
 * cases in order by trigger type, and the first case that passes calls TriggerWin. TriggerWin
 * records the condition index in the room's save data and passes it to WinStars.AddWin, which
 * calls back InvokeWinFunc. AutomaticallyGenerateWinState places pickups to satisfy the first case
 * of the first condition, fills the remaining lock spots, then fires that condition's win
 * function.
 */
using System;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using static Unity.VisualScripting.Member;
using static Unity.VisualScripting.Metadata;



public class WinConfigurations : MonoBehaviour
{
    /// <summary>
    /// Ordered conditions; a condition's position is the index stored in save data and passed to
    /// the win stars.
    /// </summary>
    public WinConfiguration[] winConditions;

    /// <summary>
    /// Static, so it finds the scene's WinConfigurations itself. It needs at least one condition
    /// with at least one case, or the [0] lookups throw.
    /// </summary>
    public static void AutomaticallyGenerateWinState()
    {
        // Pool of pickups not yet placed; a pickup leaves the pool once attached, so it is used
        // only once. Sorting by instance ID gives a fixed order for the same objects.
        List<Pickup> pickups = new List<Pickup>(GameObject.FindObjectsByType<Pickup>(FindObjectsSortMode.InstanceID));


        LockSpot[] allLockSpots = FindObjectsByType<LockSpot>(FindObjectsSortMode.InstanceID);
        for (int i = 0; i < allLockSpots.Length; i++)
        {
            // Multi-pickup lists are emptied first, so the capacity checks below start from zero.
            allLockSpots[i].multipleAttachedPickups.Clear();
        }

        WinConfigurations winConfig = FindAnyObjectByType<WinConfigurations>();
        // First pass: for each requirement of the first case, attach the first pooled pickup whose
        // index matches. Example: requirements for indices 2 and 5 take the first pickup with
        // index 2, then the first with index 5.
        for (int i = 0; i < winConfig.winConditions[0].cases[0].requirements.Length; i++)
        {
            for (int j = 0; j < pickups.Count; j++)
            {
                if (pickups[j].index == winConfig.winConditions[0].cases[0].requirements[i].pickupIndex)
                {
                    winConfig.winConditions[0].cases[0].requirements[i].lockSpot.Attach(pickups[j], true);
                    // Removing inside the loop is fine only because the loop breaks right after
                    // it.
                    pickups.Remove(pickups[j]);
                    break;
                }
            }
        }

        // Second pass: offer the remaining pickups to every lock spot, once per index in that
        // spot's accept list.
        for (int i = 0; i < allLockSpots.Length; i++)
        {
            foreach (int surfaceAcceptablePickup in allLockSpots[i].pickupIndiciesToAccept)
            {
                bool hasAttachedToLockspot = false;
                List<Pickup> toRemove = new List<Pickup>();

                for (int j = 0; j < pickups.Count; j++)
                {
                    Pickup currentPickup = pickups[j];


                    if (currentPickup == null)
                        continue;

                    // A pickup is skipped if it has the wrong index for a strict spot, is not
                    // lockable, or the spot's multi-pickup list has reached capacity.
                    if (currentPickup.index != surfaceAcceptablePickup && allLockSpots[i].onlyAcceptSpecificPickups)
                        continue;

                    else if (!currentPickup.lockable ||
                        (allLockSpots[i].multiplePickupCapacity <= allLockSpots[i].multipleAttachedPickups.Count))
                        continue;


                    // If lockspot doesnt have ordering lets go
                    OrderedRegion orderedRegion = allLockSpots[i].GetComponent<OrderedRegion>();
                    // Without an ordered region, the first fitting pickup is taken. It is
                    // re-parented under any moving surface above the spot so that it moves with
                    // that surface.
                    if (orderedRegion == null)
                    {
                        hasAttachedToLockspot = true;
                        allLockSpots[i].Attach(currentPickup, true);

                        toRemove.Add(currentPickup);
                        MovingSurface surface = allLockSpots[i].GetComponentInParent<MovingSurface>();
                        if (surface != null)
                        {
                            currentPickup.transform.parent = surface.transform;
                        }
                        // Once we attach one, we should move on
                        break;
                    }
                    // SPECIAL CASE WHERE THE LOCKSPOT HAS ORDERING TO HANDLE
                    else
                    {
                        // If this is incorrect, move on to next Pickup, 
                        int[] secondaryIndicies = orderedRegion.correctConfigurations[0].secondaryIndicies;
                        // With an ordered region, only pickups listed in its first correct
                        // configuration fit. The secondary index must also match at the same
                        // position, but only when both arrays have the same length. Example: with
                        // indices {1,2} and secondary {0,1}, a pickup with index 2 fits only if
                        // its secondary index is 1.
                        int[] indicies = orderedRegion.correctConfigurations[0].indicies;
                        for (int s = 0; s < indicies.Length; s++)
                        {
                            if (currentPickup.index == indicies[s])
                            {
                                if (secondaryIndicies.Length == indicies.Length && currentPickup.secondaryIndex != secondaryIndicies[s])
                                    continue;

                                hasAttachedToLockspot = true;
                                allLockSpots[i].Attach(currentPickup, true);

                                toRemove.Add(currentPickup);
                                // No matter if correct or incorrect, we have attached to this lockspot, so break
                                break;
                            }
                        }
                        // Stop scanning pickups for this accepted index once one is attached.
                        if (hasAttachedToLockspot)
                            break;


                    }
                }
                if (toRemove.Count > 0)
                {
                    // Attached pickups leave the pool before the next accepted index is tried.
                    pickups.RemoveAll(x => toRemove.Contains(x));
                }

                // Spots that take a single pickup stop after their first attach; multi spots
                // continue through their accept list.
                if (hasAttachedToLockspot && !allLockSpots[i].acceptsMultiplePickups)
                {
                    // We have attached already, we don't want MORE, this is done
                    break;
                }
            }
        }

        // After placement, each ordered region rearranges its pickups into its first correct
        // ordering.
        foreach (OrderedRegion orderedRegion in GameObject.FindObjectsByType<OrderedRegion>(FindObjectsSortMode.None))
        {
            orderedRegion.ApplyFirstCorrectOrderingDirect();
        }

        // Sticky glove handling
        Pickup[] allPickups = GameObject.FindObjectsByType<Pickup>(FindObjectsSortMode.InstanceID);
        foreach (Pickup pickup in allPickups)
        {
            // Each pickup refreshes its moving-surface parenting after all the moves above.
            pickup.UpdateMovingSurfaceParenting();
        }

        // Fires the first condition's win function directly; no win is recorded and no stars
        // change here.
        winConfig.InvokeWinFunc(0);
    }

    /// <summary>
    /// Does nothing once a win has been shown. The first passing case ends the search.
    /// </summary>
    public void EvaluateWinConditions()
    {
        if (WinStars.Singleton.GetHasWon())
            return;
        // Loop for evaluation
        for (int i = 0; i < winConditions.Length; i++)
        {
            for (int j = 0; j < winConditions[i].cases.Length; j++)
            {
                switch (winConditions[i].cases[j].winTriggerType)
                {
                    case WinConditionRequirements.Win_SPECIFIC_LOCKSPOTS:
                        if (WinCase_SpecificLockspots(i, j))
                        {
                            return;
                        }
                        break;
                    case WinConditionRequirements.Win_ANY_LOCKSPOTS:
                        if (WinCase_AnyLockspot(i, j))
                        {
                            return;
                        }
                        break;
                    case WinConditionRequirements.Win_CUSTOM_AndFillAllLockspots:
                        if (WinCase_Custom(i, j))
                        {
                            return;
                        }
                        break;
                }
            }
            
        }
        

        // Reached only when no case passed, so the room's latest win index is reset to -1.
        GridManager.Singleton.gridDictionary[GridManager.Singleton.currentRoomCoordinate].saveData.latestWinIndex = -1;
    }

    /// <summary>
    /// The evaluation runs through the grid manager on every physics step.
    /// </summary>
    public void FixedUpdate()
    {
        GridManager.Singleton.EvaluateWinConditions();
    }
    /// <summary>
    /// Requirements are checked in order, and the first empty or mismatched lock spot ends the
    /// loop. The win fires only on reaching the last requirement; for example, with three matched
    /// requirements it fires at j = 2. An empty requirement list never wins.
    /// </summary>
    private bool WinCase_SpecificLockspots(int winConditionIndex, int caseIndex)
    {
        for (int i = winConditionIndex, j = 0; j < winConditions[i].cases[caseIndex].requirements.Length; j++)
        {
            if (winConditions[i].cases[caseIndex].requirements[j].lockSpot.attachedPickup == null)
            {
                break;
            }
            // If pickup attached to it is not the right one
            if (winConditions[i].cases[caseIndex].requirements[j].lockSpot.attachedPickup.index !=
                winConditions[i].cases[caseIndex].requirements[j].pickupIndex)
            {
                break;
            }
            // Otherwise if we have found the last one, that is a win!
            if (j == winConditions[i].cases[caseIndex].requirements.Length - 1)
            {
                TriggerWin(i, caseIndex);
                return true;
            }
        }
        return false;
    }

    private bool WinCase_AnyLockspot(int winConditionIndex, int caseIndex)
    {
        // Every lock spot under this object's parent must be filled, or, if it has an ordered
        // region, that region must report correct.
        LockSpot[] lockspots = transform.parent.GetComponentsInChildren<LockSpot>();
        for (int i = 0; i < lockspots.Length; i++)
        {
            OrderedRegion orderedRegion = lockspots[i].GetComponent<OrderedRegion>();
            if (orderedRegion != null)
            {
                if (!orderedRegion.IsCorrect())
                {
                    return false;
                }
            }
            else
            {
                if (lockspots[i].attachedPickup == null)
                {
                    return false;
                }
            }
           
        }

        // Each listed requirement must then hold the pickup with the required index. With no
        // requirements, filling all spots is enough.
        for (int i = winConditionIndex,j = 0; j < winConditions[i].cases[caseIndex].requirements.Length; j++)
        {
            if (winConditions[i].cases[caseIndex].requirements[j].lockSpot.attachedPickup == null)
            {
                return false;
            }
            // If pickup attached to it is not the right one
            if (winConditions[i].cases[caseIndex].requirements[j].lockSpot.attachedPickup.index !=
                winConditions[i].cases[caseIndex].requirements[j].pickupIndex)
            {
                return false;
            }

        }

        TriggerWin(winConditionIndex,caseIndex);
        return true;
    }
    
    private bool WinCase_Custom(int winConditionIndex, int caseIndex)
    {
        print("Evaluate custom");
        // Make sure it can potentially win
        LockSpot[] lockspots = transform.parent.GetComponentsInChildren<LockSpot>();
        // Single spots need an attached pickup and multi spots need at least one entry before the
        // custom check runs.
        for (int i = 0; i < lockspots.Length; i++)
        {
            if (!lockspots[i].acceptsMultiplePickups && lockspots[i].attachedPickup == null)
            {
                return false;
            }
            if (lockspots[i].acceptsMultiplePickups && lockspots[i].multipleAttachedPickups.Count <= 0)
            {
                return false;
            }
        }

        if (winConditions[winConditionIndex].cases[caseIndex].customWinCondition != null)
        {
            int evaluate = winConditions[winConditionIndex].cases[caseIndex].customWinCondition.Evaluate();
            print(evaluate);
            // Any result other than -1 counts as a win; a missing custom condition never wins.
            if (evaluate != -1)
            {
                // Invoke animation with the index
                TriggerWin(winConditionIndex, caseIndex);
                return true;
            }
        }
        return false;
    }

    public void TriggerWin(int winConditionIndex, int caseIndex)
    {
        // An empty achievement id skips the platform unlock.
        if (winConditions[winConditionIndex].cases[caseIndex].achievementIdToUnlock != "")
        {
            SteamIntergration.UnlockAchievement(winConditions[winConditionIndex].cases[caseIndex].achievementIdToUnlock);
        }
        // Written before AddWin, which reads and saves the same room data.
        GridManager.Singleton.gridDictionary[GridManager.Singleton.currentRoomCoordinate].saveData.latestWinIndex = winConditionIndex;
        WinStars.Singleton.AddWin(winConditionIndex);
    }

    public void InvokeWinFunc(int winConditionIndex)
    {
        // Called from AddWin and from AutomaticallyGenerateWinState; a null event is skipped.
        if (winConditions[winConditionIndex].onWinFunction != null)
        {
            print("invoked win");
            winConditions[winConditionIndex].onWinFunction.Invoke();
        }
    }
}
