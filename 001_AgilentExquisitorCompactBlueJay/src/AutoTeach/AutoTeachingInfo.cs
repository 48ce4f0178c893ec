/*
 * Defines the objects that XmlSerializer maps an auto-teach configuration onto. AutoTeachingInfo
 * is the root, with a list of per-module StationProperty records plus one FormulaVariable,
 * CalibrationPlate, CameraVariable and TipVariable section. Every scalar in these sections is
 * marked [XmlAttribute], so each section is one XML element whose values sit in attributes, while
 * the root's unmarked properties become child elements. None of these classes declares a
 * constructor or any validation, so values arrive exactly as the XML states them and absent ones
 * stay zero or null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay.AutoTeach
{
    /// <summary>
    /// Its five properties start as null and are filled only when the matching child element is
    /// present in the XML, so code reading a partial file can meet null sections.
    /// </summary>
    public class AutoTeachingInfo
    {
        /// <summary>
        /// With no XmlArray attributes, the list is written as a StationProperties wrapper element
        /// holding one StationProperty element per item, in list order; nothing here rejects two
        /// items with the same Module.
        /// </summary>
        public List<StationProperty> StationProperties { get; set; }

        public FormulaVariable FormulaVariable { get; set; }

        public CalibrationPlate CalibrationPlate { get; set; }

        public CameraVariable CameraVariable { get; set; }

        public TipVariable TipVariable { get; set; }
    }

    /// <summary>
    /// Integer settings for the Z motor and related height and vision offsets. Each is an Int32
    /// attribute, so a non-numeric value such as "abc" makes deserialization throw
    /// InvalidOperationException instead of falling back to zero.
    /// </summary>
    public class FormulaVariable
    {
        [XmlAttribute]
        public Int32 MotorZRange { get; set; }

        [XmlAttribute]
        public Int32 MotorZFindHardStopCurrentLimit { get; set; }

        [XmlAttribute]
        public Int32 MotorZHome2 { get; set; }

        [XmlAttribute]
        public Int32 MotorZSpeedFeedForwardGain { get; set; }

        [XmlAttribute]
        public Int32 MotorZAccelerationFeedForwardGain { get; set; }

        [XmlAttribute]
        public Int32 ZmaxHeight_MinusValue { get; set; }

        [XmlAttribute]
        public Int32 Vision_Y_Offset { get; set; }

        [XmlAttribute]
        public Int32 Vision_Z_Offset_Short { get; set; }

        [XmlAttribute]
        public Int32 Vision_Z_Offset { get; set; }

        [XmlAttribute]
        public Int32 Z_Height_Tolerence { get; set; }

        [XmlAttribute]
        public Int32 Z_Height_Estimate { get; set; }

        [XmlAttribute]
        public Int32 Default_ZmaxHeight { get; set; }

        [XmlAttribute]
        public Int32 Default_Z_Height_Estimate { get; set; }
    }

    /// <summary>
    /// Float defaults in three sets told apart by prefix: Default_, Default_Small_ and
    /// Default_Outer_Small_. Drop the Default_ prefix and the names match BuildFormulaReturn's
    /// properties one for one. Only the Default_ set has the A, B and C terms, and only the
    /// Default_Small_ set has the Min/Max pixel bounds.
    /// </summary>
    public class CalibrationPlate
    {
        [XmlAttribute]
        public float Default_m__m_Y_c_Y { get; set; }

        [XmlAttribute]
        public float Default_c__m_Y_c_Y { get; set; }

        [XmlAttribute]
        public float Default_A__Yphy_c_Y { get; set; }

        [XmlAttribute]
        public float Default_B__Yphy_c_Y { get; set; }

        [XmlAttribute]
        public float Default_C__Yphy_c_Y { get; set; }

        [XmlAttribute]
        public float Default_m__m_X_c_X { get; set; }

        [XmlAttribute]
        public float Default_c__m_X_c_X { get; set; }

        [XmlAttribute]
        public float Default_m__Xphy_Xpix { get; set; }

        [XmlAttribute]
        public float Default_c__Xphy_Xpix { get; set; }

        [XmlAttribute]
        public float Default_m_Y_0 { get; set; }

        [XmlAttribute]
        public float Default_c_Y_0 { get; set; }

        [XmlAttribute]
        public float Default_Small_m__m_Y_c_Y { get; set; }

        [XmlAttribute]
        public float Default_Small_c__m_Y_c_Y { get; set; }

        [XmlAttribute]
        public float Default_Small_m__Yphy_c_Y { get; set; }

        [XmlAttribute]
        public float Default_Small_c__Yphy_c_Y { get; set; }

        [XmlAttribute]
        public float Default_Small_m__m_X_c_X { get; set; }

        [XmlAttribute]
        public float Default_Small_c__m_X_c_X { get; set; }

        [XmlAttribute]
        public float Default_Small_m__Xphy_Xpix { get; set; }

        [XmlAttribute]
        public float Default_Small_c__Xphy_Xpix { get; set; }

        [XmlAttribute]
        public float Default_Small_m_Y_0 { get; set; }

        [XmlAttribute]
        public float Default_Small_c_Y_0 { get; set; }

        [XmlAttribute]
        public float Default_Small_MinXpix { get; set; }

        [XmlAttribute]
        public float Default_Small_MinYpix { get; set; }

        [XmlAttribute]
        public float Default_Small_MaxXpix { get; set; }

        [XmlAttribute]
        public float Default_Small_MaxYpix { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_m__m_Y_c_Y { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_c__m_Y_c_Y { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_m__Yphy_c_Y { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_c__Yphy_c_Y { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_m__m_X_c_X { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_c__m_X_c_X { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_m__Xphy_Xpix { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_c__Xphy_Xpix { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_m_Y_0 { get; set; }

        [XmlAttribute]
        public float Default_Outer_Small_c_Y_0 { get; set; }

        /// <summary>
        /// The only integer in this section, so unlike the float coefficients it accepts only
        /// whole-number text; a value such as "1.5" fails to load.
        /// </summary>
        [XmlAttribute]
        public Int32 PlateThickness { get; set; }
    }

    /// <summary>
    /// One record per module, named by the free-text Module attribute. X_Offset, Y_Offset and
    /// HeightOffset are floats and the rest are Int32, so fractional text loads into the float
    /// fields but fails in the integer ones.
    /// </summary>
    public class StationProperty
    {
        [XmlAttribute]
        public string Module { get; set; }

        [XmlAttribute]
        public Int32 X_FindZHeight { get; set; }

        [XmlAttribute]
        public Int32 Y_FindZHeight { get; set; }

        [XmlAttribute]
        public float X_Offset { get; set; }

        [XmlAttribute]
        public float Y_Offset { get; set; }

        [XmlAttribute]
        public Int32 X_VisionDefault { get; set; }

        [XmlAttribute]
        public Int32 Y_VisionDefault { get; set; }

        [XmlAttribute]
        public Int32 ZmaxHeight { get; set; }

        [XmlAttribute]
        public Int32 StripTube_X_Offset { get; set; }

        [XmlAttribute]
        public Int32 StripTube_Z_Offset { get; set; }

        [XmlAttribute]
        public Int32 TipBox2_X_Offset { get; set; }

        [XmlAttribute]
        public Int32 TipBox2_Y_Offset { get; set; }

        [XmlAttribute]
        public Int32 TipBox4_Y_Offset { get; set; }

        [XmlAttribute]
        public float HeightOffset { get; set; }

        [XmlAttribute]
        public Int32 Z_Height_Estimate { get; set; }

        [XmlAttribute]
        public Int32 X_OffsetFromTB1 { get; set; }

        [XmlAttribute]
        public Int32 Y_OffsetFromTB1 { get; set; }

        [XmlAttribute]
        public Int32 Z_OffsetFromTB1 { get; set; }

        [XmlAttribute]
        public Int32 DistanceBarrelToFilter { get; set; }
    }

    /// <summary>
    /// Camera settings that mix float and double attributes. XmlSerializer parses these with
    /// invariant formatting, so "0.5" loads but a decimal comma such as "0,5" fails.
    /// </summary>
    public class CameraVariable
    {
        [XmlAttribute]
        public float Tips_length_offset { get; set; }

        [XmlAttribute]
        public float AutoTeach_Offset { get; set; }

        [XmlAttribute]
        public double XY_AllowPixel { get; set; }

        [XmlAttribute]
        public double ImageCenterPoint_X { get; set; }

        [XmlAttribute]
        public double ImageCenterPoint_Y { get; set; }

        [XmlAttribute]
        public double XY_AllowPoint { get; set; }

        [XmlAttribute]
        public double XY_CenterPoint { get; set; }
    }
}
