/*
 * Rewrites a path that starts with the configured USB root folder so it starts with the USB root
 * display name, and returns any other path unchanged.
 */
using system = Microsoft.WindowsCE.Forms;
using System.Windows.Forms;

namespace Agilent.Instrumentation.Framework.Core.Settings
{
    public class DriveInfo
    {
        public static string GetUSBRootDisplayName(string name)
        {
            int usbRootFolder_Length = AppSetting.USBRootFolder.Length;
            // The prefix match ignores case, and names that already start with the display name
            // are left alone.
            if ( string.Compare(name, 0, AppSetting.USBRootFolder, 0, usbRootFolder_Length, true) == 0
            &&  string.Compare(name, 0, AppSetting.USBRootDisplayName, 0, AppSetting.USBRootDisplayName.Length, true) != 0)
            {
                if (name.Length > usbRootFolder_Length)
                {
                    // For example, with root "R" and display name "D", "R\a" becomes "D\a".
                    return string.Format("{0}{1}", AppSetting.USBRootDisplayName, name.Substring(usbRootFolder_Length, name.Length - usbRootFolder_Length));
                }
                else
                {
                    return AppSetting.USBRootDisplayName;
                }
            }
            
            return name;
        }
    }
}
