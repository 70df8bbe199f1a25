/// <summary>
/// Three win-condition requirement values, numbered 0 to 2 in declaration order.
/// </summary>
public enum WinConditionRequirements {
    Win_SPECIFIC_LOCKSPOTS,
    Win_ANY_LOCKSPOTS,
    Win_CUSTOM_AndFillAllLockspots
}
