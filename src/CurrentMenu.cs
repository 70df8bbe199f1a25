/// <summary>
/// Names three menu values, Title, Map and Settings, numbered 0 to 2.
/// </summary>
public enum CurrentMenu
{
    Title,
    Map,
    Settings
}
