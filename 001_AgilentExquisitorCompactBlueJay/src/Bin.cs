using System.Xml.Serialization;
namespace Agilent.Exquisitor.Compact.BlueJay
{
    /// <summary>
    /// Holds all details about Bin which is needed for LiquidHandler working
    /// Inherits from Labware
    /// </summary>
    public class Bin : Labware
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Bin() : base()
        {
        }

        /// <summary>
        /// Gets or sets Bin depth of the bin
        /// </summary>
        [XmlAttribute]
        public float BinDepth { get; set; }
        /// <summary>
        /// Gets or sets width of the bin
        /// </summary>
        [XmlAttribute]
        public float Width { get; set; }
        /// <summary>
        /// Gets or sets length of the bin
        /// </summary>
        [XmlAttribute]
        public float Length { get; set; }
        /// <summary>
        /// Gets or sets PadHeight of the bin
        /// </summary>
        [XmlAttribute]
        public float PadHeight { get; set; }
        /// <summary>
        /// From 1.0.2.3 Teaching Column Offset XYZ is added 
        /// Move to Zero Position, Move X and Y back to offset, lower Z to bin depth -padheight-1, 
        /// then move X and Y so that the tips are aligned with bin, X will be -16un alligned with bin, Y will be 25un alligned with nin.
        /// we need to add 16unit in X and -25unit in Y to align with bin bottom.
        /// </summary>
        [XmlIgnore]
        public float TeachingColOffset { get; set; }
        /// <summary>
        /// From 1.0.2.3 Teaching Column Offset XYZ is added 
        /// Move to Zero Position, Move X and Y back to offset, lower Z to bin depth -padheight-1, 
        /// then move X and Y so that the tips are aligned with bin, X will be -16un alligned with bin, Y will be 25un alligned with nin.
        /// we need to add 16unit in X and -25unit in Y to align with bin bottom.
        /// </summary>
        [XmlIgnore]
        public float TeachingRowOffset { get; set; }
        /// <summary>
        /// From 1.0.2.3 Teaching Column Offset XYZ is added 
        /// Move to Zero Position, Move X and Y back to offset, lower Z to bin depth -padheight-1, 
        /// then move X and Y so that the tips are aligned with bin, X will be -16un alligned with bin, Y will be 25un alligned with nin.
        /// we need to add 16unit in X and -25unit in Y to align with bin bottom.
        /// </summary>
        [XmlIgnore]
        public float TeachingZOffset { get; set; }
        /// <summary>
        /// This is serialized to XML. The barcode and teaching offsets below it are XmlIgnore, so
        /// they are not saved and are set to default values after a load.
        /// </summary>
        [XmlAttribute]
        public float AboveWellClearance { get; set; }
        /// <summary>
        /// X axis Barcode scan offset in um, apply plus or minus offset depend on the Labware fixture on the deck.
        /// </summary>
        [XmlIgnore]
        public float BarcodeX { get; set; }

        /// <summary>
        /// Y axis Barcode scan offset in um, apply plus or minus offset depend on the Labware fixture on the deck
        /// </summary>
        [XmlIgnore]
        public float BarcodeY { get; set; }

        /// <summary>
        /// Z axis Barcode scan offset in um, apply plus or minus offset depend on the Labware fixture on the deck
        /// </summary>
        [XmlIgnore]
        public float BarcodeZ { get; set; }

        /// <summary>
        /// Gets or sets Number of Dispense into Hole for Scatter Dispense, Default value is ScatterTipsCountDefault
        /// </summary>
        [XmlIgnore]
        public int ScatterTipsCount { get; set; }

        /// <summary>
        /// Gets or sets Scatter Dispense Tips Threshold value, Default value is ScatterTipsThresholdDefault
        /// </summary>
        public int ScatterTipsThreshold { get; set; }

        /// <summary>
        /// Gets or sets Scatter Y Offset 
        /// </summary>
        public int ScatterYStrokeLength { get; set; }

        /// <summary>
        /// Gets or sets Scatter Z Height
        /// </summary>
        public int ScatterZHeight { get; set; }

        /// <summary>
        /// Shallow copy the fields
        /// </summary>
        /// <returns>object</returns>
        public override object Clone()
        {
            // MemberwiseClone copies only the fields of this object. Any reference-typed members
            // inherited from Labware are shared with the original, so changing them through the
            // clone also changes the source.
            Bin bin = (Bin)this.MemberwiseClone();  // doesn't handle di object
            return bin;
        }
    }
}
