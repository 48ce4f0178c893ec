/*
 * Indexes four pages from zero: run setup, run info, labware info, audit trails.
 */
namespace Agilent.Instrumentation.Framework.Bluejay.ViewPostRunData
{
    internal enum RunDataPage
    {
        RunSetupPage = 0,
        RunInfoPage,
        LabwareInfoPage,
        AuditTrailsPage
    }
}
