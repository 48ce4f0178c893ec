/*
 * Abstract base for self-test modules, with a range check that includes both limits and a helper
 * that reverses a byte array in place and returns that same array.
 */
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
    public abstract class SelfTestModuleBase
    {
        public bool IsWithinRange(float value, float minimum, float maximum)
        {
            return (value >= minimum && value <= maximum);
        }
        public byte[] GetTuningDataByte(byte[] dataBytes)
        {
            System.Array.Reverse(dataBytes);
            return dataBytes;
        }
    }
}
