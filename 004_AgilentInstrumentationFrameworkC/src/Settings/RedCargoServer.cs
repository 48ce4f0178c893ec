/*
 * Holds one process-wide path in a static field, null until assigned.
 */
namespace Agilent.Instrumentation.Framework.Core.Settings
{
    public class RedCargoServer
    {
        static string _path;

        public static string Path
        {
            get { return RedCargoServer._path; }
            set { RedCargoServer._path = value; }
        }
    }
}
