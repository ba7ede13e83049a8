/*
 * Tab and source identifiers for the switch view model, each enum numbered contiguously from 0.
 */
namespace ObvaVo.Switch.ViewModel
{
    public enum EAboutTab : int
    {
        General = 0,
        Switch = 1,
    }

    /// <summary>
    /// Six top-level tabs, 0–5; Setup, Routing, Status, Settings, Troubleshooting and About each
    /// have their own sub-tab enum in this file.
    /// </summary>
    public enum EMelveViaTabs : int
    {
        Setup = 0,
        Routing = 1,
        Status = 2,
        Settings = 3,
        Troubleshooting = 4,
        About = 5,
    }

    public enum EPresetSource : int
    {
        Flash = 0,
        File = 1,
    }

    public enum ERoutingTabs : int
    {
        Routing = 0,
        Rs232 = 1,
        Quick = 2,
        SourceView = 3,
        DestinationView = 4,
    }

    public enum ESettingsTabs : int
    {
        General = 0,
        Serial = 1,
        Ethernet = 2,
        USB = 3,
    }

    public enum ESetupTabs : int
    {
        Connections = 0,
        Switches = 1,
        Zones = 2,
        Ports = 3,
        Presets = 4,
    }

    public enum EStatusTabs : int
    {
        Temperature = 0,
        Voltage = 1,
        Fans = 2,
    }

    public enum ETroubleShootingTabs : int
    {
        Log = 0,
        UpdateFirmware = 1,
        SerialCommandApp = 2,
        Scripting = 3,
    }
}
