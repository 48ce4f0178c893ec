/*
 * Holds the framework version string as a compile-time constant.
 */
namespace Agilent.Instrumentation.Framework.Core.Settings
{
    class Info
    {
         public const string FW_VERSION = "3.1.1408.0601";
    }
}
