using System.Collections.Generic;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    /// <summary>
    /// Message templates of the errors raised by the infrastructure itself, keyed by the ErrorName
    /// of their exceptions. Instrument error tables append these entries to their own.
    /// </summary>
    public static class CommonErrorResources
    {
        public static Dictionary<string, string> ErrorTable = new Dictionary<string, string>
        {
            {"OVER_RETRY_LIMIT_1", "Over retry limit {0}" },
            {"FAILED_RESET", "Unable to reset firmware" },
            {"ABORTED_OPERATION", "Aborted operation" }
        };
    }
}
