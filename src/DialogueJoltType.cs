/// <summary>
/// Which way a settings toggle jolts; buttons pass it as an int (Left is 0, Right is 1).
/// </summary>
public enum DialogueJoltType
{
    Left,
    Right
}
