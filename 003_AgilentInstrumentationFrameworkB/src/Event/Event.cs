using System;
using Agilent.Instrumentation.Framework.Bluejay;

namespace Agilent.Instrumentation.Framework.Bluejay.Event
{
    /// <summary>
    /// To send the resultstate from upgradedownload to upgradestep4
    /// </summary>
    class FwUpgradeCancelDownloadEvent : EventArgs
    {
        /// <summary>
        /// Read-only: the result state is fixed at construction.
        /// </summary>
        private readonly Enums.ResultState m_resultState;

        /// <summary>
        /// The resultstate
        /// </summary>
        public Enums.ResultState ResultState
        {
            get { return m_resultState; }
        }

        /// <summary>
        /// Carries the result state from the download step to step 4 of the upgrade wizard.
        /// </summary>
        public FwUpgradeCancelDownloadEvent(Enums.ResultState resultState)
        {
            m_resultState = resultState;
        }
    }

    /// <summary>
    /// To send the remote file location to upgradestep4
    /// </summary>
    class FwUpgradeRemoteFileLoctionEvent : EventArgs
    {
        /// <summary>
        /// Read-only: the path is fixed at construction.
        /// </summary>
        private readonly string m_fullPath;
        /// <summary>
        /// Package zip file locaiotn in remote store
        /// </summary>
        public string FullPath
        {
            get { return m_fullPath; }
        }

        /// <summary>
        /// Carries the full path of the package zip file in the remote store.
        /// </summary>
        public FwUpgradeRemoteFileLoctionEvent(string fullPath)
        {
            m_fullPath = fullPath;
        }
    }

    /// <summary>
    /// To tell whether there is a new protocol alert
    /// </summary>
    class ProtocolAlertChangedEvent : EventArgs
    {
        private readonly bool m_hasNew;

        public bool HasNew
        {
            get { return m_hasNew; }
        }

        /// <summary>
        /// True when a new protocol alert is present.
        /// </summary>
        public ProtocolAlertChangedEvent(bool hasNew)
        {
            m_hasNew = hasNew;
        }
    }
}
