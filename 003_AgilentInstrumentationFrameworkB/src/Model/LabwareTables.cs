/*
 * Holds the deserialized labware table: the barcode layouts (LabwareMatrix), a confirmation
 * message and the table's version. GetLabwareMatrixByIndex selects the layouts for a scanned
 * barcode and deck column. CheckCompatibility compares Version against MIN_SUPPORT_VERSION.
 */
using System.Collections.Generic;

using System;
using System.Xml.Serialization;

using Agilent.Instrumentation.Framework.Core.Exceptions;


namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    [Serializable]
    [XmlRoot(ElementName = "LabwareTable")]
    public class LabwareTables
    {
        const string MIN_SUPPORT_VERSION = "1.1.2005.0501";

        [XmlElement("LabwareMatrix")]
        public List<LabwareMatrix> LabwareMatrixList { get; set; }

        [XmlElement("ConfirmationMessage")]
        public ConfirmationMessage ConfirmationMessage { get; set; }

        [XmlAttribute("Version")]
        public String Version { get; set; }

        public LabwareTables()
        {
            LabwareMatrixList = new List<LabwareMatrix>();
        }

        public List<LabwareMatrix> GetLabwareMatrixByIndex(String barcode, Int32 column)
        {
            List<LabwareMatrix> matrix = new List<LabwareMatrix>();

            foreach (var labwareMatrix in this.LabwareMatrixList)
            {
                // Every layout whose Index prefixes the barcode in the given column is kept, so
                // several may match; an empty list means none did.
                if (barcode.StartsWith(labwareMatrix.Index) && column == labwareMatrix.Column)
                    matrix.Add(labwareMatrix);
            }

            return matrix;
        }

        /// <summary>
        /// Check the LabwareTable file is compatible or not
        /// </summary>
        /// <returns></returns>
        public bool CheckCompatibility()
        {
            try
            {
                if (String.IsNullOrEmpty(Version))
                    return false;

                // Versions compare component by component: "1.2" passes because its minor 2
                // exceeds 1, while "1.1.2005.500" fails because 500 is below 501. A malformed
                // string throws, and the catch returns false.
                Version version = new Version(Version);
                Version minVersion = new Version(MIN_SUPPORT_VERSION);

                int value = version.CompareTo(minVersion);

                if (value >= 0)
                    return true;

                return false;
            }
            catch (Exception e)
            {
                HandleException.Process("LabwareTable.CheckCompatibility", e);

                return false;
            }
        }
    }
}
