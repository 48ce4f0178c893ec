/*
 * Internal numeric codes for user permissions and access levels. Permission codes in the 100s
 * match Standard = 100 and those in the 200s match Advanced = 200, so a code's hundreds digit
 * equals a level's value; Service = 300 has no permission codes here.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    internal enum UserPermission
    {        
        EditPCRCycleNumber = 101,
        DeletePostRunData = 102,
        DeleteDiagnosticReport = 103,
        FirmwareUpdate = 104,
        ProtocolUpdate = 105,
        ChangeDefaultProtocolVersion = 106,
        ChangeProtocolRunOption = 107,
        ChangeChillerSetting = 108,
        ChangeEmailAlertSetting = 109,
        ChangeNPlAlertSetting = 110,
        AddUser = 111,
        RemoveUser = 112,
        ViewUserList = 113,
        ChangeSampleTrackerConnection = 114,
        ChangeOperationMode = 115,
        HardwareUsageTracking = 116,
        ChangeReagentExpirationErrorBypassSetting = 117,

        EditMotorAndPMList = 202,
        EditConnectionSettings = 203
     
    }

    internal enum AccessLevel
    {
        Standard = 100,
        Advanced = 200,
        Service = 300
        
    }

}
