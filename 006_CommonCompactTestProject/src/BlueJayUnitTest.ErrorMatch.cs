/*
 * Decides whether an error report fits this entry: its code must equal index + 1, one of its
 * comma-separated module names must match lookup.moduleName, and its type must be ErrorLevel2.
 */
using System.Linq;
using Agilent.Exquisitor.Compact.Infrastructure;

namespace CommonCompactTestProject
{
    public partial class BlueJayUnitTest
    {
        private sealed partial class ErrorMatch
        {
            public bool MatchesError(ErrorHandlingData error)
            {
                // The code is offset by one from index, so index 0 matches ErrorCode 1.
                if (error != null && error.ErrorCode == index + 1)
                {
                    string moduleName = error.ModuleName;
                    char[] separators = new char[] { ',' };
                    // ModuleName may list several modules separated by commas; any exact,
                    // case-sensitive match to lookup.moduleName counts.
                    if (moduleName.Split(separators).Any(n => n.CompareTo(lookup.moduleName) == 0))
                    {
                        // A matching code and module still fail unless the level is ErrorLevel2.
                        return error.ErrorType.Equals(ErrorType.ErrorLevel2);
                    }
                }
                return false;
            }
        }
    }
}
