/*
 * Defines three states for a teach item: Pass, Error and None.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.AutoTeaching
{
    public enum TeachItemStatus
    {
        Pass,
        Error,
        None
    }
}
