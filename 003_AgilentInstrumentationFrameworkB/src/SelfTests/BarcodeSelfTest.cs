using Agilent.Exquisitor.Compact.BlueJay;
using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core;
using System;

namespace Agilent.Instrumentation.Framework.Bluejay.SelfTests
{
    class BarcodeSelfTest : SelfTestModuleBase
    {
        #region Private Members
        private bool m_isSelfTestPass = false;
        #endregion Private Members
        #region Constructors
        /// <summary>
        /// Holds the barcode self-tests: decoder version check, tip box read, and gantry homing
        /// afterwards.
        /// </summary>
        public BarcodeSelfTest()
        {
        }
        #endregion Constructors
        #region Public Methods
        /// <summary>
        /// Initializes barcode driver.
        /// </summary>
        /// <param name="lowSpec"></param>
        /// <param name="highSpec"></param>
        /// <returns>Boolean status.</returns>
        public bool Initialize(int lowSpec, int highSpec)
        {
            CoreIntergration.Instance.ModuleController.Barcode.BarcodeNewInit();
            return true;
        }
        /// <summary>
        /// Performs self test for retrieving of decoder version. 
        /// </summary>
        /// <param name="lowSpec">Low spec.</param>
        /// <param name="highSpec">High spec.</param>
        /// <param name="barcodeDecoderVer">Version</param>
        /// <returns>Boolean status.</returns>
        public bool RetrieveDecoderVersion(int lowSpec, int highSpec, string barcodeDecoderVer)
        {
            string decoderVersionRead = string.Empty;
            string strToLog = string.Empty;

            decoderVersionRead = CoreIntergration.Instance.ModuleController.Barcode.BarcodeGetDecoderVersion();
            strToLog = string.Format("Barcode Decoder Version: {0}, Read: {1}", barcodeDecoderVer, decoderVersionRead);

            LoggerManager.Instance.AddDebugLog("BarcodeSelfTest", "RetrieveDecoderVersion", strToLog);

            // Exact, case-sensitive match against the expected version string.
            if (barcodeDecoderVer == decoderVersionRead)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Performs barcode scanning self-test on tip box 1, then homes the Gantry.
        /// </summary>
        /// <param name="lowSpec">Low spec</param>
        /// <param name="highSpec">High spec</param>
        /// <param name="tipBox1Barcode">Barcode</param>
        /// <returns>Boolean status.</returns>
        public bool Scanning(int lowSpec, int highSpec, string tipBox1Barcode)
        {
            // Reads the barcode at tip box 1; the result is compared below with an ordinal,
            // case-sensitive string.Compare.
            string barcodeRead = CoreIntergration.Instance.ModuleController.Barcode.RetrieveBarcodeAt(BarcodeStationEnum.TipBox1, true);

            // Only an exact match passes.
            if (string.Compare(barcodeRead, tipBox1Barcode) == 0)
                m_isSelfTestPass = true;
            else
                m_isSelfTestPass = false;

            string strToLog = string.Format("Tip Box 1 barcode: {0}, Read: {1}", tipBox1Barcode, barcodeRead);
            LoggerManager.Instance.AddDebugLog("BarcodeSelfTest", "Scanning", strToLog);

            // Post Self-Test, need to home Gantry else other self-tests will fail
            CoreIntergration.Instance.ModuleController.GantryXYZ.Homing(Dimension.Z);
            CoreIntergration.Instance.ModuleController.GantryXYZ.Homing(Dimension.X);
            CoreIntergration.Instance.ModuleController.GantryXYZ.Homing(Dimension.Y);
            LoggerManager.Instance.AddDebugLog("BarcodeSelfTest", "Scanning", "Gantry X, Y, Z completed homing.");

            return m_isSelfTestPass;
        }
        #endregion Public Methods
    }
}
