using Agilent.Exquisitor.Compact.Infrastructure;
using Agilent.Exquisitor.Compact.Infrastructure.Checksum;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Text;

namespace CommonCompactTestProject
{
    /// <summary>
    ///This is a test class for RemoteCANTest and is intended
    ///to contain all RemoteCANTest Unit Tests
    ///</summary>
    [TestClass]
    public class RemoteCANUnitTest
    {
        public RemoteCANUnitTest()
        {
        }

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }
        private TestContext testContextInstance;

        /// <summary>
        ///A test for CalculateChecksum
        ///</summary>
        [TestMethod()]
        public void TestChecksumCalculation()
        {
            byte[] DataBuffer = { 0x00, 0x00, 0x00, 0x00, 0x95, 0x00, 0x04, 0x24, 0x06, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            ushort checksumResult;
            checksumResult = CRC.GetCRC16_CITT(DataBuffer);
            Assert.AreEqual<ushort>(0xFE4F, checksumResult);
        }

        /// <summary>
        /// A test for VerifyCRC
        /// </summary>
        [TestMethod()]
        public void TestVerifyChecksum()
        {
            byte[] DataBuffer = { 0x00, 0x00, 0x00, 0x00, 0x95, 0x00, 0x04, 0x24, 0x06, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            bool verify;

            // A zero expected value must not verify, since this packet's checksum is 0xFE4F.
            verify = CRC.VerifyCRC16_CITT(DataBuffer, 0);
            Assert.IsFalse(verify);

            verify = CRC.VerifyCRC16_CITT(DataBuffer, 0xFE4F);
            Assert.IsTrue(verify);

            // Altering one byte must change the checksum, so the old value no longer verifies.
            DataBuffer[0] = 1;    // change an element and try again, should fail
            verify = CRC.VerifyCRC16_CITT(DataBuffer, 0xFE4F);
            Assert.IsFalse(verify);
        }

        /// <summary>
        /// A test for CreateFrame
        /// </summary>
        [TestMethod()]
        public void TestCreateFrame()
        {
            // Frame layout: 4 start bytes, 14-byte packet, 2-byte checksum, the same packet and
            // checksum again, then 1 end byte, 37 bytes in all.
            byte[] FullFrame = new byte[4 + 14 + 2 + 14 + 2+1];
            byte[] TestPacket = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] data = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
            byte[] Stx = { 0x02, 0x00, 0x00, 0x00 };
            byte[] Etx = { 0x01 };

            // The 8 data bytes fill offsets 6 to 13, so the whole 14-byte packet is set before its
            // checksum is taken.
            Buffer.BlockCopy(data, 0, TestPacket, 6, data.Length);

            // create the test packet with checksums
            ushort crcOrg = CRC.GetCRC16_CITT(TestPacket);
            // BitConverter follows the machine's byte order, so on little-endian hosts the low
            // checksum byte comes first in the frame.
            byte[] crcPacketOrg = BitConverter.GetBytes(crcOrg);

            Buffer.BlockCopy(Stx, 0, FullFrame, 0, Stx.Length);
            Buffer.BlockCopy(TestPacket, 0, FullFrame, Stx.Length, TestPacket.Length);
            Buffer.BlockCopy(crcPacketOrg, 0, FullFrame, Stx.Length + TestPacket.Length, crcPacketOrg.Length);
            // The second copy must start after the first packet and its checksum: 4 + 14 + 2 = 20.
            Buffer.BlockCopy(TestPacket, 0, FullFrame, 20, TestPacket.Length);   // 20 = Stx.Length + TestPacket.Length + crcPacketOrg.Length
            Buffer.BlockCopy(crcPacketOrg, 0, FullFrame, 20+TestPacket.Length, crcPacketOrg.Length); // 34 = 20 + TestPacket.Length
            // The end byte sits at 4 + (14 + 2) * 2 = 36, the last index of the 37-byte frame.
            Buffer.BlockCopy(Etx, 0, FullFrame, 36, Etx.Length);    //36 = Stx.Length + (TestPacket.Length + crcPacketOrg.Length)*2;

        }
    }
}
