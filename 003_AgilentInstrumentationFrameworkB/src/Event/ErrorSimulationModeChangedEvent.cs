using System;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    /// <summary>
    /// Error Simulation Mode Changed Event Class
    /// </summary>
    public class ErrorSimulationModeChangedEvent : EventArgs
    {
        /// <summary>
        /// Fixed at construction; there is no setter, so handlers cannot change the reported mode.
        /// </summary>
        private bool m_isEnable;

        /// <summary>
        /// Indicates whether Error Simulation Mode is enable or not
        /// </summary>
        public bool IsEnable
        {
            get { return m_isEnable; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="isEnable">True to indicate Error Simulation mode is enable</param>
        public ErrorSimulationModeChangedEvent(bool isEnable) { m_isEnable = isEnable; }
    }

    /// <summary>
    /// Carries the transfer mode and firmware location together; both are set only by the
    /// constructor.
    /// </summary>
    class FirmwareUpdateRemoteControlEvent : EventArgs
    {
        private bool m_isFTPMode = false;
        /// <summary>
        /// Property to indicate that whether the firmware updated via FTP
        /// </summary>
        public bool IsFTPMode
        {
            get { return m_isFTPMode; }
        }

        /// <summary>
        /// Stays empty unless the constructor is given a path; a null argument is stored as null.
        /// </summary>
        private String m_fullPath = String.Empty;
        /// <summary>
        /// Property to show the selected firmware, which could be remote or local folder
        /// </summary>
        public String FullPath
        {
            get { return m_fullPath; }
        }

        /// <summary>
        /// Constructor of Firemware Update Control Class
        /// </summary>
        /// <param name="isFTPMode">Flag to indicate whether the firmware updated via FTP</param>
        public FirmwareUpdateRemoteControlEvent(bool isFTPMode, String fullPath)
        {
            m_isFTPMode = isFTPMode;
            // The path is stored as given, without checking whether it exists or is remote.
            m_fullPath = fullPath;
        }
    }

    /// <summary>
    /// Identifies the module for a simulated error by key; the key is fixed once constructed.
    /// </summary>
    class IHCErrorSimulationTriggerEvent : EventArgs
    {
        private String m_moduleKey = String.Empty;
        public String ModuleKey
        {
            get { return m_moduleKey; }
        }

        public IHCErrorSimulationTriggerEvent(String moduleKey)
        {
            // A null key replaces the empty-string default.
            m_moduleKey = moduleKey;
        }
    }
}
