/// <summary>
/// Ranked UI priority levels, numbered from Key at 1 to Most at 3.
/// </summary>
public enum UiPriorityStandardValues
{
    Key = 1,
    Main = 2,
    Most = 3
}
