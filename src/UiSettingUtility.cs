/// <summary>
/// Maps a user agent string to a device type by substring tests and derives per-device defaults
/// from it: UI priority 1 for smartphones, 2 for tablets and 3 for PCs, and mandatory fields only
/// for every type except PC.
/// </summary>
public class UiSettingUtility
{
    public static ClientDeviceType ClientDeviceDetection(string userAgent)
    {
        if (userAgent == null)
            return ClientDeviceType.Unknown;

        // Lowercasing makes each keyword test case-insensitive.
        string UserAgent = userAgent.ToLower();

        // Tablet tests run before smartphone tests, so their order decides mixed agents: an agent
        // with both 'ipad' and 'mobile' is a tablet, while 'android' counts as a tablet only
        // without 'mobile'.
        if ((UserAgent.Contains("android") && !UserAgent.Contains("mobile")) ||
                UserAgent.Contains("ipad") ||
                (UserAgent.Contains("blackberry") && !UserAgent.Contains("mobile")) ||
                UserAgent.Contains("tablet"))
        {
            return ClientDeviceType.Tablet;
        }
        else if ((UserAgent.Contains("android") && UserAgent.Contains("mobile")) ||
                (UserAgent.Contains("iphone") || UserAgent.Contains("ipod")) ||
                (UserAgent.Contains("blackberry") && UserAgent.Contains("mobile")) ||
                (UserAgent.Contains("smartphone") || UserAgent.Contains("mobile")) ||
                UserAgent.Contains("portable"))
        {
            return ClientDeviceType.SmartPhone;
        }
        else if (UserAgent.Contains("windows") ||
                UserAgent.Contains("winnt") ||
                UserAgent.Contains("win98") ||
                UserAgent.Contains("win95") ||
                UserAgent.Contains("macintosh") || 
                UserAgent.Contains("x11"))
        {
            // Reached only when no tablet or smartphone keyword matched, so a Windows agent
            // containing 'mobile' counts as a smartphone.
            return ClientDeviceType.PC;
        }

        return ClientDeviceType.Unknown;
    }

    public static int ChooseDefaultUiPriority(ClientDeviceType clientDeviceType)
    {
        // Unknown has no case in the switch and keeps the initial 1, the same as a smartphone.
        int defaultUiPriority = 1;

        switch (clientDeviceType)
        {
            case ClientDeviceType.SmartPhone:
                defaultUiPriority = 1;
                break;
            case ClientDeviceType.Tablet:
                defaultUiPriority = 2;
                break;
            case ClientDeviceType.PC:
                defaultUiPriority = 3;
                break;
        }

        return defaultUiPriority;
    }

    public static bool ChooseDefaultShowOnlyMandatoryFields(ClientDeviceType clientDeviceType)
    {
        // Unknown keeps the initial true, so only a detected PC shows all fields by default.
        bool defaultShowOnlyMandatoryFields = true;

        switch (clientDeviceType)
        {
            case ClientDeviceType.SmartPhone:
                defaultShowOnlyMandatoryFields = true;
                break;
            case ClientDeviceType.Tablet:
                defaultShowOnlyMandatoryFields = true;
                break;
            case ClientDeviceType.PC:
                defaultShowOnlyMandatoryFields = false;
                break;
        }

        return defaultShowOnlyMandatoryFields;
    }
}
