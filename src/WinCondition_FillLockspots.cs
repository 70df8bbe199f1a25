/*
 * Serializable data pairing lock spots with pickup indices, grouped into a win case with a trigger
 * type, a custom condition and an achievement id.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class LockSpotWinCondition
{
    public LockSpot lockSpot;
    public int pickupIndex;
}

[System.Serializable]
public class WinCondition_FillLockspots
{
    public WinConditionRequirements winTriggerType;
    public LockSpotWinCondition[] requirements;

    public CustomWinCondition customWinCondition;

    public string achievementIdToUnlock = "";

   
}
