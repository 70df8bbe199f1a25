/// <summary>
/// Three cursor states, Pointing, Reaching and Grabbing, numbered 0, 1 and 2.
/// </summary>
public enum CursorState
{
    Pointing,
    Reaching,
    Grabbing
}
