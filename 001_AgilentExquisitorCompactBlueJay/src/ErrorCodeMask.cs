/*
 * Byte enums for error-code handling: both action enums have ClearAll 0 and NoAction 0xFF, and
 * only ErrorCodeMask has ClearID (2).
 */
using Agilent.Common.Compact.IO;
using Agilent.Common.Compact.Logging;


namespace Agilent.Exquisitor.Compact.BlueJay
{
    public enum ErrorCodeAction : byte { ClearAll = 0, SetID, NoAction = 0xFF };
    public enum ErrorCodeMask : byte { ClearAll = 0, SetID, ClearID, NoAction = 0xFF };
    public enum ErrorCodeType : byte { GetErrorCode = 0, GetMaskCode = 1 };
}
