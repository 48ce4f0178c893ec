using Agilent.Exquisitor.Compact.Infrastructure;
using System.Xml.Serialization;
using Agilent.Exquisitor.Compact.BlueJay.Modules;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.Pipette
{
    /// <summary>
    /// Tips volume operation
    /// </summary>
    public class TipsVolumeOperation : TipsOperation
    {
        /// <summary>
        /// These backing fields exist so that the setters below can clamp their values.
        /// </summary>
        private float m_volume;
        private float m_dynamicTipsExtension;
        private float m_distanceFromWellBottom;
        private float m_tipTouchDragDistance;

        /// <summary>
        /// This field is not serialized; it holds the result of CalculateDTX and is null until that
        /// method runs.
        /// </summary>
        private DTXParameter m_dtxZParameter;

        #region Properties

        /// <summary>
        /// Volume 
        /// </summary>
        [XmlAttribute]
        public float Volume
        {
            get { return m_volume; }
            // The volume is clamped into 0..200, so a negative value becomes 0 and 250 becomes
            // 200.
            set { m_volume = Util.GetValidValueInRange(value, 0f, 200f); }
        }

        /// <summary>
        /// Liquid class name(identifier)
        /// </summary>
        [XmlAttribute]
        public string LiquidClass { get; set; }

        /// <summary>
        /// Distance from well bottom       
        /// </summary>
        [XmlAttribute]
        public float DistanceFromWellBottom
        {
            get { return m_distanceFromWellBottom; }
            // The distance is clamped into 0..20, so out-of-range values are stored at the nearest
            // bound.
            set { m_distanceFromWellBottom = Util.GetValidValueInRange(value, 0f, 20f); }
        }

        /// <summary>
        /// Tip touch side during the aspirate/dispense  
        /// </summary>
        [XmlAttribute]
        public TipTouchSide TipTouchSide { get; set; }

        /// <summary>
        /// Retract distance after the aspirate/dispense  
        /// </summary>
        [XmlAttribute]
        public float TipTouchRetractDistance { get; set; }

        /// <summary>
        /// Horizontal offset to get tip touch aspirate/dispense  
        /// </summary>
        [XmlAttribute]
        public float TipTouchHorizontalOffset { get; set; }

        /// <summary>
        /// Drag distance for tip touch aspirate/dispense  
        /// </summary>
        [XmlAttribute]
        public float TipTouchDragDistance
        {
            get { return m_tipTouchDragDistance; }
            // The drag distance is clamped into 0..3.5, the same bounds as DynamicTipExtension.
            set { m_tipTouchDragDistance = Util.GetValidValueInRange(value, 0f, 3.5f); }
        }

        /// <summary>
        /// Dynamic tip extension   
        /// </summary>
        [XmlAttribute]
        public float DynamicTipExtension
        {
            get { return m_dynamicTipsExtension; }
            // The extension is clamped into 0..3.5, so 5 is stored as 3.5.
            set { m_dynamicTipsExtension = Util.GetValidValueInRange(value, 0f, 3.5f); }
        }

        /// <summary>
        /// Dynamic tip extension calculation results.   
        /// </summary>
        [XmlIgnore]
        public DTXParameter DTXParameter
        {
            get { return m_dtxZParameter; }
            set { m_dtxZParameter = value; }
        }

        /// <summary>
        /// Gets a value indicating whether TouchOffLevel less than Dynamic Tip Exteion minus Droplet offset min.
        /// </summary>
        [XmlIgnore]
        public bool IsValidDTXParameter
        {
            get
            {
                if (this.DTXParameter == null)
                {
                    // Before CalculateDTX has been called, this property reports false rather than
                    // throwing.
                    return false;
                }

                return this.DTXParameter.IsValidDTXAcceleration;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether stay above tip liquid surface.
        /// </summary>
        [XmlAttribute]
        public bool StayAboveOfWell { get; set; }

        #endregion

        /// <summary>
        /// Calculate dynamic tip extension value.
        /// </summary>
        public void CalculateDTX()
        {
            // The result depends on the current property values. Call this again after changing
            // them, because nothing recalculates it automatically.
            this.DTXParameter = PipetteModule.GetDTXParameter(this);
        }
    }
}
