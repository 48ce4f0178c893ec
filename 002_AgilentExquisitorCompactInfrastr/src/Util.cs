using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.Infrastructure
{
    public class Util
    {
        /// <summary>
        /// Operation types that run on the host itself rather than through a module controller.
        /// </summary>
        public static List<Type> SupportedHostOperationsType = new List<Type>()
        {
            typeof(Dwell),
            typeof(EndLoop),
            typeof(InvokeProcess),
            typeof(Pause),
            typeof(StartLoop),
            typeof(Wait),
            typeof(ConditionInvoke),
        };
        /// <summary>
        /// Returns enum member names in declaration order; a non-enum type throws
        /// ArgumentException.
        /// </summary>
        public static string[] GetEnumStrings<T>()
        {
            Type t = typeof(T);
            if (!t.IsEnum)
            {
                throw new ArgumentException("Type '" + t.Name + "' is not an enum");
            }

            // Return all the field values
            return t.GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(field => field.IsLiteral)
                .Select(field => field.Name)
                .ToArray();
        }
        /// <summary>
        /// Same as GetEnumStrings but returns typed values; members that share a value each appear
        /// once per name.
        /// </summary>
        public static T[] GetEnumValues<T>()
        {
            Type t = typeof(T);
            if (!t.IsEnum)
            {
                throw new ArgumentException("Type '" + t.Name + "' is not an enum");
            }
            // Return all the field values
            return t.GetFields(BindingFlags.Static | BindingFlags.Public)
                .Where(field => field.IsLiteral)
                .Select(field => (T)(field.GetValue(null)))
                .ToArray();
        }
        /// <summary>
        /// Clamps value into [min, max]. If min is greater than max, a value below min returns min,
        /// so callers must order the bounds first. Example: 12 in the range 0 to 10 gives 10.
        /// </summary>
        public static UInt16 GetValidValueInRange(UInt16 value, UInt16 min, UInt16 max)
        {
            if (value < min)
            {
                return min;
            }//max <= min must be handle before call this function
            else if (value > max)
            {
                return max;
            }//max <= min must be handle before call this function
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Get the valid value in range, which is MIN =< value =< MAX
        /// </summary>
        /// <param name="value">is a value</param>
        /// <param name="min">is a min value</param>
        /// <param name="max">is a max value</param>
        /// <returns>the valid value is assigned into value again, which could be adjust be limited by range MIN <= value <= MAX,</returns>
        public static float GetValidValueInRange(float value, float min, float max)
        {
            // NaN fails both comparisons and is returned unchanged.
            if (value < min)
            {
                return min;
            }//max <= min must be handle before call this function
            else if (value > max)
            {
                return max;
            }//max <= min must be handle before call this function
            else
            {
                return value;
            }
        }
        /// <summary>
        /// Shared gate that starts open: Reset pauses waiting protocol threads and Set resumes
        /// them.
        /// </summary>
        public static ManualResetEvent PauseProtocolManualResetEvent = new ManualResetEvent(true);
    }

}
