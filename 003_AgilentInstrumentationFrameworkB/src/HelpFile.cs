/*
 * Maps a form name to its help page. Most names return a bare .htm file name, but MainPage returns
 * a local web address instead.
 */
using System.IO;
using System.Reflection;

namespace Agilent.Instrumentation.Framework.Bluejay
{
    static class HelpFile
    {
        public static string AssignHelpPage(string FormName)
        {
            string filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // This is the fallback for any name without a case below. A null FormName also lands
            // here, because a null string matches no case and reaches the default branch.
            string helpFileName = "home-help.htm";

            switch (FormName)
            {
                case "MainPage":
                    helpFileName = @"http://localhost//helps//main.html";
                    break;
                case "Login":
                    helpFileName = "login-help.htm";
                    break;
                case "NewProgram":
                    helpFileName = "new-program-help.htm";
                    break;
                case "RunTimePage":
                    helpFileName = "status-help.htm";
                    break;
                case "BrowseReport":
                    helpFileName = "report-help.htm";
                    break;
                case "Setting":
                    helpFileName = "settings-help.htm";
                    break;
                default:
                    break;
            }

            return helpFileName;
        }
    }
}
