/*
 * Bundles a list of error-handling records with CAN data into one report object; it holds the two
 * values and does no work itself.
 */
using System.Collections.Generic;
using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Common.Compact.IO;

namespace Agilent.Exquisitor.Compact.BlueJay
{
    public class ErrorCodeReportData
    {
        public List<ErrorHandlingData> ErrorHandlingData
        {
            get;
            set;
        }

        public CANData CANData
        {
            get;
            set;
        }

        
    }
}
