// Stand-in for SecureBlackbox's SBStringList.TElStringList: a list of strings (file names handed to
// TElPGPWriter.SignFiles). Only the ArrayList members callers use are needed.
using System.Collections;

namespace SBStringList
{
    /// <summary>
    /// A list of strings.
    /// </summary>
    public class TElStringList : ArrayList
    {
    }
}
