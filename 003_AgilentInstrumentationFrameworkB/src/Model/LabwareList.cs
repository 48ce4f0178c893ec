/*
 * Holds the XML list of Labware entries, each tying a deck position (ID, column and row) to a
 * simulated barcode. GetSimulateBarCode returns the barcode of the first entry that matches all
 * three position values, or an empty string when none does.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Instrumentation.Framework.Bluejay.Model
{
    [Serializable]
    [XmlRootAttribute(ElementName = "LabwareList")]
    public class LabwareList
    {
        [XmlElementAttribute("Labware")]
        public List<Labware> LabwaresList { get; set; }

        public LabwareList()
        {
            LabwaresList = new List<Labware>();
        }

        public String GetSimulateBarCode(int index, int column, string row)
        {
            Labware labwareMatrix = null;
            foreach (var labware in this.LabwaresList)
            {
                // Row is compared as an exact, case-sensitive string.
                if (labware.ID != index || labware.Column != column || labware.Row != row)
                    continue;
                labwareMatrix = labware;
                break;
            }

            return labwareMatrix == null ? String.Empty : labwareMatrix.SimulateBarCode;
        }
    }

    [Serializable]
    public class Labware
    {
        /// <summary>
        /// These defaults make attributes absent from the XML read as empty strings, zero and false
        /// rather than null.
        /// </summary>
        public Labware()
        {
            Name = String.Empty;
            Visible = false;
            SimulateBarCode = String.Empty;
            ID = 0;
            Column = 0;
            Row = String.Empty;
        }

        [XmlAttributeAttribute("Name")]
        public string Name { get; set; }

        [XmlAttributeAttribute("Visible")]
        public bool Visible { get; set; }

        [XmlAttributeAttribute("SimulateBarCode")]
        public string SimulateBarCode { get; set; }

        [XmlAttributeAttribute("ID")]
        public int ID { get; set; }

        [XmlAttributeAttribute("Column")]
        public int Column { get; set; }

        [XmlAttributeAttribute("Row")]
        public string Row { get; set; }
    }
}
