/// <summary>
/// Kinds of client device, with Unknown as the fallback value.
/// </summary>
public enum ClientDeviceType
{
    SmartPhone = 0,
    Tablet = 1,
    PC = 2,
    Unknown = 3
}
