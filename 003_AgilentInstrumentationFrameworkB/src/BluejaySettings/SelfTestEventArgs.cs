/*
 * Carries one self-test progress report to event subscribers: the test state, the total number of
 * tests, the current test number, a duration and the test list. The constructor sets all five
 * values, and each can be replaced afterwards through its property. A handler can therefore change
 * what later handlers of the same event see.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Resources;

using Agilent.Instrumentation.Framework.Core.Settings;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.FileIO;
using Agilent.Instrumentation.Framework.Core.Forms;
using Agilent.Instrumentation.Framework.Core.Logger;
using Agilent.Instrumentation.Framework.UI.UIProgressBar;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Bluejay.Model;
using Agilent.Instrumentation.Framework.Bluejay.Bar;
using Agilent.Instrumentation.Framework.UI.UIScrollListBox;


namespace Agilent.Instrumentation.Framework.Bluejay.BluejaySettings
{
    /// <summary>
    /// Summary description for SelfTestEventArgs.
    /// </summary>
    public class SelfTestEventArgs : EventArgs
    {
        #region private member

        private int m_selftestTotalTest;
        private int m_selftestCurrentTest;
        private int m_selftestDuration;
        private SelfTest.SelfTestState m_selftestState;
        private SelfTestList m_selftestList;

        #endregion


        #region public property

        public int SelfTestTotalTest
        {
            get
            {
                return m_selftestTotalTest;
            }
            set
            {
                m_selftestTotalTest = value;
            }
        }

        public int SelfTestCurrentTest
        {
            get
            {
                return m_selftestCurrentTest;
            }
            set
            {
                m_selftestCurrentTest = value;
            }
        }

        public int SelfTestDuration
        {
            get
            {
                return m_selftestDuration;
            }
            set
            {
                m_selftestDuration = value;
            }
        }

        public SelfTest.SelfTestState SelfTestState
        {
            get
            {
                return m_selftestState;
            }

            set
            {
                m_selftestState = value;
            }
        }

        public SelfTestList SelfTestList
        {
            get
            {
                return m_selftestList;
            }

            set
            {
                m_selftestList = value;
            }
        }

        #endregion

        #region public SelfTestEventArgs(
        /// <summary>
        /// No argument is checked. A null list, or any integers, including a current test number
        /// above the total, are stored exactly as given.
        /// </summary>
        public SelfTestEventArgs(SelfTest.SelfTestState state, int totalTest, int currentTest, int duration,SelfTestList selfTestList)
        {
            m_selftestState = state;
            m_selftestTotalTest = totalTest;
            m_selftestCurrentTest = currentTest;
            m_selftestDuration = duration;
            m_selftestList = selfTestList;
        }
        #endregion

    }
}
