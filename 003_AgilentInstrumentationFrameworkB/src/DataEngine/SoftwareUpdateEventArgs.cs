/*
 * Decodes a firmware-update notification packet into a status, a target file name and error text.
 * The constructor empties the string fields and then runs ProcessData. ProcessData reads four
 * header bytes, picks the target file from a bit mask, and fills the status and error strings from
 * the status byte. The count of files being upgraded is a static field. It is therefore shared by
 * every instance and carries over from one notification to the next: transfer-in-progress packets
 * raise it, and two failure cases reset it to zero.
 */
using System;

using Agilent.Common.Compact.Logging;
using Agilent.Instrumentation.Framework.EventBroker;
using Agilent.Instrumentation.Framework.EventBroker.Handlers;

namespace Agilent.Instrumentation.Framework.Bluejay.DataEngine
{
    internal class SoftwareUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Static, so one counter serves all notifications in the process, and FileNumUpgrading
        /// reads it through any instance. Example: three TransferInProgress packets leave it at 3
        /// until a MallocFailed packet, or an InvalidHandle reply to Terminate, sets it back to 0.
        /// </summary>
        private static int m_fileNumUpgrading = 0;

        /// <summary>
        /// Bit flags tested against the second packet byte. Several may be set at once; ProcessData
        /// takes the first match in the order LOBSTER, FPGA_A, FPGA_B, MOTOR.
        /// </summary>
        public const byte LOBSTER = 0x1;
        public const byte FPGA_A = 0x2;
        public const byte FPGA_B = 0x4;
        public const byte MOTOR = 0x8;

        /// <summary>
        /// File names reported for each flag; xip_File is the one chosen for LOBSTER.
        /// </summary>
        public const string xip_File = "xip.bin";
        public const string bootImage_File = "bootimage_b0.nb0";
        public const string fpgaA_File = "cherating_main_top.bin";
        public const string fpgaB_File = "cherating_acq_top.bin";
        public const string motor_File = "motor.bin";

        private SoftwareUpdateStatusEnum m_status;
        private int m_percentage;
        private string m_errorMessage;
        private int m_errorId;

        private byte m_commandType;
        private string m_statusStr;
        private string m_errorIdStr;
        private string m_commandTypeStr;
        private string m_fileNameUpgrading;

        private byte m_optByte0;
        private byte m_optByte1;

        /// <summary>
        /// data must hold at least four bytes. A shorter array makes ProcessData throw
        /// IndexOutOfRangeException and a null one throws NullReferenceException, and either
        /// exception leaves the constructor. The strings are set empty first so that status values
        /// ProcessData does not handle give empty text rather than null.
        /// </summary>
        public SoftwareUpdateEventArgs(byte[] data)
        {
            m_errorMessage = string.Empty;
            m_statusStr = string.Empty;
            m_errorIdStr = string.Empty;
            m_commandTypeStr = string.Empty;

            ProcessData(data);
        }

        /// <summary>
        /// Retrieve command type from the notification signal processing
        /// </summary>
        public byte CommandType
        {
            get
            {
                return m_commandType;
            }
        }

        /// <summary>
        /// Retrieve commandTypeStr from the notification signal processing
        /// </summary>
        public string CommandTypeStr
        {
            get
            {
                return m_commandTypeStr;
            }
        }

        /// <summary>
        /// Retrieve status from the notification signal processing
        /// </summary>
        public SoftwareUpdateStatusEnum Status
        {
            get
            {
                return m_status;
            }
        }

        /// <summary>
        /// Retrieve statusStr from the notification signal processing
        /// </summary>
        public string StatusStr
        {
            get
            {
                return m_statusStr;
            }
        }

        /// <summary>
        /// Retrieve percentage from the notification signal processing
        /// </summary>
        public int Percentage
        {
            get
            {
                return m_percentage;
            }
        }

        /// <summary>
        /// Retrieve error message from the notification signal processing
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return m_errorMessage;
            }
        }

        /// <summary>
        /// Not filled from the packet; it stays 0 until a caller assigns it.
        /// </summary>
        public int fwUpdateErrID
        {
            get
            {
                return m_errorId;
            }
            set
            {
                m_errorId = value;

            }
        }

        /// <summary>
        /// Not filled from the packet; it stays empty until a caller assigns it.
        /// </summary>
        public string fwUpdateErrIDStr
        {
            get
            {
                return m_errorIdStr;
            }
            set
            {
                m_errorIdStr = value;

            }
        }

        /// <summary>
        /// File number that is upgrading.
        /// </summary>
        public int FileNumUpgrading
        {
            get
            {
                return m_fileNumUpgrading;
            }
        }

        /// <summary>
        /// File name that is upgrading.
        /// </summary>
        public string FileNameUpgrading
        {
            get
            {
                return m_fileNameUpgrading;
            }
        }


        /// <summary>
        /// Process the data from notification signal
        /// </summary>
        /// <param name="data">data from notification signal</param>
        private void ProcessData(byte[] data)
        {
            // Byte layout: [0] command type, [1] target-file flags, [2] a second option byte, [3]
            // status.
            m_commandType = data[0];
            m_optByte0 = data[1];
            m_optByte1 = data[2];
            // The cast accepts any byte. A value without a case in the switch below leaves
            // StatusStr and ErrorMessage empty.
            m_status = (SoftwareUpdateStatusEnum)data[3];

            // Example: flags 0x06 have both FPGA bits set, but the FPGA_A test comes first, so the
            // name becomes cherating_main_top.bin. Flags with none of the four bits give "INVALID
            // FILE".
            if ((m_optByte0 & LOBSTER) != 0)
            {
                m_fileNameUpgrading = xip_File;
            }
            else if ((m_optByte0 & FPGA_A) != 0)
            {
                m_fileNameUpgrading = fpgaA_File;
            }
            else if ((m_optByte0 & FPGA_B) != 0)
            {
                m_fileNameUpgrading = fpgaB_File;
            }
            else if ((m_optByte0 & MOTOR) != 0)
            {
                m_fileNameUpgrading = motor_File;
            }
            else
                m_fileNameUpgrading = "INVALID FILE";

            switch (m_status)
            {
                // Each in-progress packet counts one more file. Only the MallocFailed case and the
                // terminated InvalidHandle case reset the counter.
                case SoftwareUpdateStatusEnum.TransferInProgress:
                    m_fileNumUpgrading++;
                    m_statusStr = "Upgrading";
                    break;


                case SoftwareUpdateStatusEnum.DiffSizeOrCorrupted:
                    m_errorMessage = " File is in different size or corrupted." + m_fileNameUpgrading;
                    m_statusStr = "DiffSizeOrCorrupted";
                    break;

                case SoftwareUpdateStatusEnum.FPGABusy:
                    m_errorMessage = "FPGA is busy.";
                    m_statusStr = "FPGABusy";
                    break;

                case SoftwareUpdateStatusEnum.FPGADiffSize:
                    m_errorMessage = "FPGA rx is in different size.";
                    m_statusStr = "FPGADiffSize";
                    break;

                // An invalid handle is only reported when it answers a Terminate command. For any
                // other command this case sets nothing, so the texts stay empty and the counter is
                // kept.
                case SoftwareUpdateStatusEnum.InvalidHandle:
                    if (m_commandType == (byte)SoftwareUpdateCommandEnum.Terminate)
                    {
                        m_errorMessage = m_fileNameUpgrading + " update failed.";
                        m_statusStr = "InvalidHandle";
                        m_fileNumUpgrading = 0;
                    }
                    break;

                // Besides setting the message, clears the shared counter, so the next in-progress
                // packet counts from 1 again.
                case SoftwareUpdateStatusEnum.MallocFailed:
                    m_errorMessage = "Error in allocating memory: " + m_fileNameUpgrading;
                    m_statusStr = "MallocFailed";
                    m_fileNumUpgrading = 0;
                    break;

                case SoftwareUpdateStatusEnum.ReadFailed:
                    m_errorMessage = "Read " + m_fileNameUpgrading + " binary file failed";
                    m_statusStr = "ReadFailed";
                    break;

                case SoftwareUpdateStatusEnum.UpgradeFail:
                    m_errorMessage = "Upgrade " + m_fileNameUpgrading + " binary file failed";
                    m_statusStr = "UpgradeFail";
                    break;

                case SoftwareUpdateStatusEnum.RebootFail:
                    m_errorMessage = "Reboot " + m_fileNameUpgrading + " binary file failed";
                    m_statusStr = "RebootFail";
                    break;
            }
        }//processData
    }//SoftwareUpdateEventArgs
}
