/*
 * Checks CANUtility.ConvertToBitArray by writing each returned bit as 0 or 1, with a dash after
 * every eighth bit, and comparing the text with an expected pattern. The patterns require the last
 * input byte to come first and each byte's least significant bit to lead its group.
 */
using System;
using System.Collections;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Agilent.Exquisitor.Compact.BlueJay;


namespace CommonCompactTestProject
{
    public partial class BlueJayUnitTest
    {
        [TestMethod()]
        public void TestGetBitArray()
        {
            String r = String.Empty;
            BitArray a;
            Int32 i;

            byte[] bytes1 = new byte[8];
            // Only the last byte is nonzero, so the expected leading 11000000 shows reversed byte
            // order and the value 3 written low bit first.
            bytes1[7] = 3;

            a = CANUtility.ConvertToBitArray(bytes1);
            for (i = 0; i < a.Length; i++)
            {
                r += Convert.ToInt32(a[i]);
                // The dash goes after each eighth bit, so a dash also follows the final group.
                if (i % 8 == 7)
                {
                    r += "-";
                }
            }
            Assert.AreEqual("11000000-" +
                    "00000000-" +
                    "00000000-" +
                    "00000000-" +
                    "00000000-" +
                    "00000000-" +
                    "00000000-" +
                    "00000000-",
                    r);



            r = String.Empty;
            // Each byte has a different value, so the order shows: 8 (bit 3 set) becomes 00010000
            // first, and 1 becomes 10000000 last.
            a = CANUtility.ConvertToBitArray(new byte[]{1, 2, 3, 4, 5, 6, 7, 8});
            for (i = 0; i < a.Length; i++)
            {
                r += Convert.ToInt32(a[i]);
                if (i % 8 == 7)
                {
                    r += "-";
                }
            }
            Assert.AreEqual("00010000-" +
                    "11100000-" +
                    "01100000-" +
                    "10100000-" +
                    "00100000-" +
                    "11000000-" +
                    "01000000-" +
                    "10000000-",
                    r);
        }

        
    }
}
