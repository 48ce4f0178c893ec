/*
 * Export choices for the teaching log: Cancel is 0, then USB as 1 and email as 2.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.Enums
{
    public enum ExportTeachingLogOption
    { 
        Cancel = 0,
        ExportToUSB,
        ExportToEmail
    }
}
