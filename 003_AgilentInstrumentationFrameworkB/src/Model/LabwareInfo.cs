/*
 * Decodes a scanned labware barcode into fixed-width fields, checks it against the run and against
 * a per-index history file, and records it after use. DecodeBarCode must run first: it stores the
 * LabwareMatrix whose field lengths drive the split, and it sets IsPassed and Error on any
 * failure. Verification then loads the history file named from Index and the matrix sample size.
 * It rejects a record already listed there or an expired component. SaveRecord writes the new
 * record to that same file. Reset clears the fields, the matrix and the loaded history so the
 * object can be reused for another scan.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using Agilent.Instrumentation.Framework.Bluejay.CoreLibrary;
using Agilent.Instrumentation.Framework.Core.Exceptions;
using Agilent.Instrumentation.Framework.Core.Logger;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    /// <summary>
    /// Serialized to XML as a Labware element with the identifying fields as attributes; the
    /// XmlIgnore members hold scan results and deck position, which are not persisted.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName ="Labware")]
    public class LabwareInfo
    {
        /// <summary>
        /// Set by GetStoreData, which only Verification calls on a passing label; while it stays
        /// empty, SaveRecord does nothing.
        /// </summary>
        string m_storeDataFilePath;

        /// <summary>
        /// Layout of the barcode being decoded, null until DecodeBarCode; GetStoreData and
        /// GetStoreDataString dereference it without a check.
        /// </summary>
        LabwareMatrix m_labwareMatrix = null;

        /// <summary>
        /// Number of history lines read by GetStoreData; SaveRecord switches from appending to
        /// rewriting the file once this reaches 1000.
        /// </summary>
        short m_lineCount = 0;

        /// <summary>
        /// History lines from the store file, each one record in the form built by
        /// GetStoreDataString.
        /// </summary>
        List<string> m_dataList = new List<string>();

        const String SEPARATOR = ";";

        const Int32 MAX_SUPPORTED_YEAR = 2099;

        /// <summary>
        /// When true, the custom-probe and capture-size checks read flags on the matrix; otherwise
        /// they compare Index against the fixed letters below.
        /// </summary>
        bool m_isSupportedVersion = false;

        #region const index
        const String PROBE_INDEX = "F";
        const String CUSTOM_PROBE_INDEX = "L";
        const String TIPBOX_INDEX = "T";
        #endregion
        public LabwareInfo()
        {
            // Starts in the passed state with empty fields, so decoding only has to record
            // failures.
            Reset();
        }

        [XmlAttribute("Name")]
        public String Name { get; set; }

        [XmlAttribute("BarCode")]
        public String BarCode { get; set; }

        [XmlAttribute("SerialNumber")]
        public String SerialNumber { get; set; }

        [XmlAttribute("PartNumber")]
        public String PartNumber { get; set; }

        [XmlAttribute("LotNumber")]
        public String LotNumber { get; set; }
        [XmlAttribute("DesignID")]
        public String DesignID { get; set; }

        [XmlAttribute("PCRCycle")]
        public Int32 PCRCycle { get; set; }

        [XmlAttribute("Location")]
        public string Location { get; set; }

        [XmlAttribute("IndexStrip")]
        public Int32 IndexStrip { get; set; }

        [XmlAttribute("ExpiryDate")]
        public String ExpiryDate { get; set; }

        [XmlIgnore]
        public bool IsPassed { get; set; }

        [XmlIgnore]
        public String Error { get; set; }

        [XmlIgnore]
        public Int32 ID { get; set; }

        [XmlIgnore]
        public String Index { get; set; }

        [XmlIgnore]
        public Int32 DisplayIndex { get; set; }

        [XmlIgnore]
        public Int32 Count { get; set; }

        [XmlIgnore]
        public Int32 Column { get; set; }

        [XmlIgnore]
        public String Row { get; set; }

        [XmlIgnore]
        public Int32 PCRCycleOffset
        {
            get
            {
                // Zero while no matrix has been decoded.
                return m_labwareMatrix != null ? m_labwareMatrix.PCRCycleOffset : 0;
            }
        }

        public String GetIndex(String barCode, Int32 indexLenth)
        {
            // Throws when barCode is shorter than indexLenth; DecodeBarCode's catch turns that
            // into the invalid-barcode error.
            return barCode.Substring(0, indexLenth);
        }

        private String GetSerialNumber(String barCode, Int32 length)
        {
            // The serial number starts right after the index, so its offset is the current Index
            // length.
            return GetNumber(barCode, Index.Length, length);
        }

        private String GetNumber(String barCode, Int32 startIndex, Int32 length)
        {
            // A barcode too short for the requested slice fails the labware instead of throwing,
            // so callers check IsPassed after each call.
            if (barCode.Length < startIndex + length)
            {
                Error = "Detected invalid barcode. Verify labware is in the right position.";

                IsPassed = false;

                return String.Empty;
            }

            return barCode.Substring(startIndex, length);
        }

        /// <summary>
        /// Consumes fixed-width fields in order: index, serial number, then part, lot, design ID,
        /// four-character expiry, PCR cycle and index strip, each only when the matrix gives it a
        /// length. position tracks the offset reached in the raw barcode and must finally equal its
        /// length. Example without a preset Index: index length 1, serial 6, part 4 and lot 5 give
        /// positions 1, 7, 11 and 16, so the barcode must be exactly 16 characters.
        /// </summary>
        public void DecodeBarCode(String barcode, LabwareMatrix matrix, bool isSupportedVersion)
        {
            try
            {
                m_labwareMatrix = matrix;

                m_isSupportedVersion = isSupportedVersion;

                Int32 position = 0;

                // A preset Index, as from SetTipBoxIndex, is absent from the scanned text, so it
                // is prefixed to BarCode and position starts at zero; otherwise the scan already
                // holds the index and position skips past it.
                if (!String.IsNullOrEmpty(Index))
                {
                    BarCode = Index + barcode;
                }
                else
                {
                    BarCode = barcode;

                    position += matrix.Index.Length;
                }

                //check sample size
                if (matrix.SampleSize > 0 && matrix.SampleSize != CoreIntergration.Instance.RunDataModel.SampleSize)
                {
                    // A matrix sample size of zero accepts any run; a non-zero one must equal the
                    // sample size chosen for the run.
                    Error = "Detected invalid labware component for the selected sample size. Verify correct sample size was selected and load correct labware.";

                    IsPassed = false;

                    return;
                }
              
                // Index is taken from BarCode, which already begins with a prefilled Index.
                Index = GetIndex(BarCode, matrix.Index.Length);

                Int32 serialLength = matrix.SerialNumber;

                // Custom probes stop right after this, so for them no later field and no final
                // length check is read.
                SerialNumber = GetSerialNumber(BarCode, matrix.SerialNumber);

                // start to get information from custom probe barcode
                if (IsCustomProbe())
                    return;
                // end to get information from custom probe barcode 

                position += serialLength;

                //get PartNumber.
                Int32 partNumberLength = matrix.PartNumber;

                // Zero length means the layout has no part number; the same pattern repeats for
                // each following field, advancing position only after a successful read.
                if (partNumberLength > 0)
                {
                    PartNumber = GetNumber(BarCode, position, partNumberLength);

                    if (!IsPassed)
                        return;

                    position += partNumberLength;
                }

                var lotLength = matrix.LotNumber;

                if (lotLength > 0)
                {
                    LotNumber = GetNumber(BarCode, position, lotLength);

                    if (!IsPassed)
                        return;

                    position += lotLength;
                }

                var designIDLength = matrix.DesignID;

                if (designIDLength > 0)
                {
                    DesignID = GetNumber(BarCode, position, designIDLength);

                    if (!IsPassed)
                        return;

                    position += designIDLength;
                }

                // Any non-empty ExpirationDate setting adds the field, and its width is fixed
                // rather than taken from the matrix.
                var date = matrix.ExpirationDate;
                if (!String.IsNullOrEmpty(date))
                {
                    //expire date's format is 'MMYY'
                    //expire Date length is 4;
                    ExpiryDate = GetNumber(barcode, position, 4);

                    if (!IsPassed)
                        return;
                    
                    position += 4;                    
                }

                var pcrCycleLenth = matrix.PCRCycle;
                String tmpPcrCycle;

                if (pcrCycleLenth > 0)
                {
                    tmpPcrCycle = GetNumber(BarCode, position, pcrCycleLenth);

                    if (!IsPassed)
                        return;

                    // Convert.ToInt32 throws on non-digit text, which the catch below reports as
                    // an invalid barcode; a leading minus sign is dropped by Math.Abs.
                    PCRCycle = Math.Abs(Convert.ToInt32(tmpPcrCycle));

                    position += pcrCycleLenth;
                }

                var indexStripLength = matrix.IndexStrip;

                if (indexStripLength > 0)
                {
                    String indexStrip = GetNumber(BarCode, position, indexStripLength);

                    if (!IsPassed)
                        return;

                    IndexStrip = Math.Abs(Convert.ToInt32(indexStrip));

                    position += indexStripLength;
                }

                // A length that differs from the sum of the field widths means the barcode does
                // not fit this layout.
                if (position != barcode.Length)
                {
                    IsPassed = false;

                    DebugLogger.Instance.AddDebug("LabwareInfo", "DecodeBarcode", String.Format("expected barcode Length = {0}, actual barcode Length = {1}, barcode = {2}", position, barcode.Length, barcode));

                    Error = "Detected invalid barcode. Verify labware is in the right position.";
                }

            }
            catch(Exception e)
            {
                // Any exception, such as a null matrix or a non-numeric count, becomes the same
                // invalid-barcode failure instead of escaping to the caller.
                HandleException.Process("LabwareInfo|DecodeBarCode", e);

                IsPassed = false;

                Error = "Detected invalid barcode. Verify labware is in the right position.";
            }
        }

        /// <summary>
        /// Runs only on a decoded, passing label. It first rejects a record already in the history
        /// file. Then, unless the run bypasses expiry, it rejects a component whose expiry has
        /// passed. Its GetStoreData call sets the path that SaveRecord later uses.
        /// </summary>
        public void Verification()
        {
            try
            {
                if (!IsPassed)
                    return;

                GetStoreData();

                // Whole-line match: a history line must equal this label's record exactly, for
                // example "SN;LOT;" for a layout that evaluates serial and lot.
                if (m_dataList.Contains(GetStoreDataString()))
                {
                    Error = "Detected a labware component that was used in a previous run. Replace with new labware.";
                    IsPassed = false;
                }
                else if (!CoreIntergration.Instance.RunDataModel.IsByPassExpirationDate)
                {
                    if (!String.IsNullOrEmpty(ExpiryDate))
                    {
                        // A separate culture object is built so its calendar can be changed
                        // without touching the current culture; TwoDigitYearMax of
                        // MAX_SUPPORTED_YEAR makes every yy read as 20yy.
                        CultureInfo culture = new CultureInfo(CultureInfo.CurrentCulture.LCID);

                        culture.Calendar.TwoDigitYearMax = MAX_SUPPORTED_YEAR;

                        // MMyy carries no day, so the parsed date is the first of that month;
                        // comparing it directly with now would fail a component during its own
                        // expiry month, so that month is handled separately below.
                        DateTime expirationDate = DateTime.ParseExact(ExpiryDate, "MMyy", culture);

                        DateTime now = DateTime.Now;

                        if (expirationDate.Month == now.Month && expirationDate.Year == now.Year)
                        {
                            // Within the expiry month, the current day is compared against the
                            // month's length rather than against its first day.
                            int days = DateTime.DaysInMonth(expirationDate.Year, expirationDate.Month);

                            if (days < now.Day)
                            {
                                Error = String.Format("Detected expired labware component. Expiration date: {0} {1}. Replace with new labware.",
                                    CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(expirationDate.Month),
                                    expirationDate.Year);

                                IsPassed = false;
                            }
                        }
                        else if (DateTime.Compare(expirationDate, now) < 0)
                        {
                            // Any earlier month has already passed its expiry.
                            Error = String.Format("Detected expired labware component. Expiration date: {0} {1}. Replace with new labware.",
                                CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(expirationDate.Month),
                                expirationDate.Year);

                            IsPassed = false;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // A malformed expiry makes ParseExact throw; that and any file error are reported
                // as an invalid barcode.
                HandleException.Process("LabwareInfo: Verification: ", e);

                IsPassed = false;

                Error = "Detected invalid barcode. Verify labware is in the right position.";
            }
        }

        /// <summary>
        /// Maps an evaluation name to its field and asks EvaluateBarcode whether that value is
        /// absent from the given history column; an unknown name returns false.
        /// </summary>
        private bool CompareEval(int index, String enumDescription)
        {
            if (enumDescription == LabwareEvalType.SERIAL_NUMBER.GetDescription())
                return EvaluateBarcode(index, SerialNumber);
            if (enumDescription == LabwareEvalType.PART_NUMBER.GetDescription())
                return EvaluateBarcode(index, PartNumber);
            if (enumDescription == LabwareEvalType.LOT_NUMBER.GetDescription())
                return EvaluateBarcode(index, LotNumber.ToString());
            if (enumDescription == LabwareEvalType.INDEX_ID.GetDescription())
                return EvaluateBarcode(index, IndexStrip.ToString());
            if (enumDescription == LabwareEvalType.BARCODE.GetDescription())
                return EvaluateBarcode(index, BarCode);

            return false;
        }
        /// <summary>
        /// History is kept per index and sample size: index F with sample size 16 reads F_16.txt in
        /// the previous-labware folder. A missing file leaves the list unchanged. Lines are added
        /// to whatever m_dataList already holds, which Reset clears.
        /// </summary>
        private void GetStoreData()
        {
            m_storeDataFilePath = String.Format("{0}{1}_{2}.txt", BluejaySettings.PathCollection.PreviousLabwareInfoFullPath, Index, m_labwareMatrix.SampleSize.ToString());
            
            if(!File.Exists(m_storeDataFilePath))
                return;

            using (StreamReader sr = new StreamReader(File.OpenRead(m_storeDataFilePath)))
            {
                while (!sr.EndOfStream)
                {
                    string lineTxt = sr.ReadLine();
                    string[] tmparr = lineTxt.Split(SEPARATOR.ToCharArray());
                    if (tmparr != null && tmparr.Length > 0)
                    {
                        m_dataList.Add(lineTxt);
                        m_lineCount++;
                    }
                }
            } 
        }

        /// <summary>
        /// index is 1-based over the ';'-separated fields of each loaded history line. Returns true
        /// when the file is missing or no line holds data in that field, and false at the first
        /// match.
        /// </summary>
        bool EvaluateBarcode(Int32 index, String data)
        {
            bool isGood = true;

            if (!File.Exists(m_storeDataFilePath))
                return isGood;

            index = index - 1;

            foreach (String it in m_dataList)
            {
                String lineTxt = it;
                String[] tmparr = lineTxt.Split(SEPARATOR.ToCharArray());
                if (tmparr != null && tmparr.Length > 0)
                {
                    if (tmparr[index] != data)
                        continue;

                    isGood = false;

                    break;
                }
            }

            return isGood;
        }

        /// <summary>
        /// Needs Verification to have set the store path. Does nothing when it has not, when the
        /// matrix skips saving, or when the layout names no evaluation fields.
        /// </summary>
        public void SaveRecord()
        {
            if (String.IsNullOrEmpty(m_storeDataFilePath) || m_labwareMatrix != null && m_labwareMatrix.SkipSaveRecord)
                return;

            if (!Directory.Exists(BluejaySettings.PathCollection.PreviousLabwareInfoFullPath))
                Directory.CreateDirectory(BluejaySettings.PathCollection.PreviousLabwareInfoFullPath);

            if (!File.Exists(m_storeDataFilePath))
                File.Create(m_storeDataFilePath).Close();

            string dataInfo = GetStoreDataString();

            if (String.IsNullOrEmpty(dataInfo))
                return;

            // Below 1000 loaded lines the record is appended. From then on, the list is trimmed to
            // its newest 1000 lines and the file is rewritten with those lines plus the new
            // record, which caps the file's growth.
            if (m_lineCount < 1000)
            {
                using (StreamWriter sw = File.AppendText(m_storeDataFilePath))
                {
                    sw.WriteLine(dataInfo);
                }
            }
            else
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                while (m_dataList.Count > 1000)
                {
                    m_dataList.RemoveAt(0);
                }

                foreach (String ex in m_dataList)
                {
                    sb.AppendLine(ex);
                }

                sb.AppendLine(dataInfo);

                using (StreamWriter stw = File.CreateText(m_storeDataFilePath))
                {
                    stw.WriteLine(sb.ToString());
                }
            }
        }

        /// <summary>
        /// Concatenates the fields named by Eval1 to Eval4 in that order, each followed by ';'.
        /// Unset slots and unknown names add nothing, so a layout with none yields an empty string.
        /// </summary>
        private String GetStoreDataString()
        {
            LabwareMatrix matrix = m_labwareMatrix;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            if (!String.IsNullOrEmpty(matrix.Eval1))
            {
                sb.Append(GetLabwareDataString(matrix.Eval1));
            }

            if (!String.IsNullOrEmpty(matrix.Eval2))
            {
                sb.Append(GetLabwareDataString(matrix.Eval2));
            }

            if (!String.IsNullOrEmpty(matrix.Eval3))
            {
                sb.Append(GetLabwareDataString(matrix.Eval3));
            }

            if (!String.IsNullOrEmpty(matrix.Eval4))
            {
                sb.Append(GetLabwareDataString(matrix.Eval4));
            }

            return sb.ToString();
        }

        private String GetLabwareDataString(String evaluationString)
        {
            if (evaluationString == LabwareEvalType.SERIAL_NUMBER.GetDescription())
                return String.Format("{0}{1}", SerialNumber, SEPARATOR);

            if (evaluationString == LabwareEvalType.PART_NUMBER.GetDescription())
                return String.Format("{0}{1}", PartNumber, SEPARATOR);

            if (evaluationString == LabwareEvalType.LOT_NUMBER.GetDescription())
                return String.Format("{0}{1}", LotNumber, SEPARATOR);

            if (evaluationString == LabwareEvalType.INDEX_ID.GetDescription())
                return String.Format("{0}{1}", IndexStrip, SEPARATOR);

            if (evaluationString == LabwareEvalType.BARCODE.GetDescription())
                return String.Format("{0}{1}", BarCode, SEPARATOR);

            return String.Empty; 
        }

        /// <summary>
        /// Leaves ID, Column, Row and DisplayIndex untouched, so deck position survives a reset;
        /// Index is cleared, so a tip box needs SetTipBoxIndex again afterwards.
        /// </summary>
        public void Reset()
        {
            BarCode = String.Empty;
            SerialNumber = String.Empty;
            PartNumber = String.Empty;
            LotNumber = String.Empty;
            ExpiryDate = String.Empty;
            DesignID = String.Empty;
            PCRCycle = 0;
            Location = String.Empty;
            IndexStrip = 0;
            
            IsPassed = true;
            Error = String.Empty;
            m_labwareMatrix = null;
            Index = String.Empty;
            m_storeDataFilePath = String.Empty;
            m_dataList.Clear(); 
        }

        public bool IsBaitProbe()
        {
            return ID == 4 && Column == 3;
        }

        /// <summary>
        /// When m_isSupportedVersion is set, DecodeBarCode must run first, because the matrix is
        /// read without a null check.
        /// </summary>
        public bool IsCustomProbe()
        {
            if (m_isSupportedVersion)
                return m_labwareMatrix.IsCustomProbe;
            else
                return Index == CUSTOM_PROBE_INDEX;
        }

        public bool IsShowCaptureSize()
        {
            if (m_isSupportedVersion)
                return m_labwareMatrix.ShowCaptureSize;
            else
            {
                // Without version support, both probe index letters show the capture size.
                return Index == CUSTOM_PROBE_INDEX
                    || Index == PROBE_INDEX;
            }
        }

        /// <summary>
        /// Must be called before DecodeBarCode so the preset index is prefixed to the scanned text.
        /// </summary>
        public void SetTipBoxIndex()
        {
            Index = TIPBOX_INDEX;
        }
    }
}
