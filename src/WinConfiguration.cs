/*
 * A set of win cases and the event to invoke on winning.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

[Serializable]
public class WinConfiguration { 
    public WinCondition_FillLockspots[] cases;
    public UnityEvent onWinFunction;
    
}
