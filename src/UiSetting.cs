/*
 * Holds UI choices derived from a user agent string: the constructor detects the device type,
 * picks that type's default UI priority and mandatory-fields flag, and starts the current values
 * at those defaults, which the reset methods restore.
 */
using System;

public class UiSetting
{
    public int CurrentUiPriority { get; set; }
    /// <summary>
    /// Private, so defaults fixed in the constructor cannot change afterwards.
    /// </summary>
    private int DefaultUiPriority { get; set; }

    public bool ShowOnlyMandatoryFields { get; set; }
    private bool DefaultShowOnlyMandatoryFields { get; set; }

    public ClientDeviceType ClientDeviceType { get; set; }

    public UiSetting(String userAgent)
    {
        ClientDeviceType clientDeviceType = UiSettingUtility.ClientDeviceDetection(userAgent);
        ClientDeviceType = clientDeviceType;
        DefaultUiPriority = UiSettingUtility.ChooseDefaultUiPriority(clientDeviceType);
        SetUiPriorityToDefault();

        DefaultShowOnlyMandatoryFields = UiSettingUtility.ChooseDefaultShowOnlyMandatoryFields(clientDeviceType);
        SetShowOnlyMandatoryFieldsToDefault();
    }

    public void SetUiPriorityToDefault()
    {
        this.CurrentUiPriority = this.DefaultUiPriority;
    }

    public void SetShowOnlyMandatoryFieldsToDefault()
    {
        this.ShowOnlyMandatoryFields = this.DefaultShowOnlyMandatoryFields;
    }
}
