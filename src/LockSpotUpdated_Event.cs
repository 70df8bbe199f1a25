/*
 * Fires scene reactions when a group of lock spots becomes all filled or stops being so. LockSpot
 * calls EvaluateAllEvents on attach and release. Each instance checks whether all its spots hold a
 * pickup. Only when that result changes does it set its animator trigger and show or hide its
 * objects.
 */
using System;
using UnityEngine;

[Serializable]
public class ConditionalEvent_Animation
{

    public Animator animator;
    public string trueTrigger;
    public string falseTrigger;

}

[Serializable]
public class ConditionalEvent_Active
{

    public GameObject[] objectsToToggle;

}

public class LockSpotUpdated_Event : MonoBehaviour
{

    /// <summary>
    /// Starts false, so an all-empty start fires nothing, while a group that is already full fires
    /// the true side at its first evaluation.
    /// </summary>
    bool previousState = false;

    public LockSpot[] lockSpots;
    public ConditionalEvent_Animation animationEvent;
    public ConditionalEvent_Active setActiveEvent;

    void Start()
    {

        previousState = false;

    }

    public static void EvaluateAllEvents()
    {

        LockSpotUpdated_Event[] events = FindObjectsByType<LockSpotUpdated_Event>(FindObjectsSortMode.None);

        for (int i = 0; i < events.Length; i++)
        {

            events[i].EvaluateEvent();

        }

    }

    public void EvaluateEvent()
    {

        // An empty lockSpots array leaves this true.
        bool state = true;
        for (int i = 0; i < lockSpots.Length; i++)
        {

            if (lockSpots[i].attachedPickup == null)
            {

                state = false;

            }

        }

        if (previousState != state)
        {

            previousState = state;

            if (animationEvent.animator != null)
            {

                if (state == true)
                {

                    animationEvent.animator.SetTrigger(animationEvent.trueTrigger);

                }
                else
                {

                    animationEvent.animator.SetTrigger(animationEvent.falseTrigger);

                }

            }

            // Objects are shown when the group fills and hidden when it stops being full.
            for (int i = 0; i < setActiveEvent.objectsToToggle.Length; i++)
            {

                setActiveEvent.objectsToToggle[i].SetActive(state);

            }

        }

    }

}
