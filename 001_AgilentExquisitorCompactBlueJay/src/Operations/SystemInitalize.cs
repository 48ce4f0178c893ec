using Agilent.Exquisitor.Compact.Infrastructure.Operations;
using System.Xml.Serialization;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations
{
    /// <summary>
    /// These values are explicit bit patterns: Auto (0x03) includes the BumpRegistration bit
    /// (0x01), and the value 0x02 is not defined.
    /// </summary>
    public enum InitializationMode
    {
        Normal = 0x00,
        BumpRegistration = 0x01,
        Auto = 0x03,
    }

    /// <summary>
    /// System initialization operation
    /// </summary>
    public class SystemInitialize : Operation
    {
        /// <summary>
        /// Initial SystemInitialize instance
        /// </summary>
        public SystemInitialize()
        {
            m_name = "SystemInitialize";
            // This operation targets the whole system, not any single module.
            Module = ModuleName.SYSTEM;
        }

        #region Properties

        /// <summary>
        /// Initialization Parameter
        /// </summary>
        [XmlAttribute]
        public Agilent.Exquisitor.Compact.BlueJay.InitializationMode Mode { get; set; }

        /// <summary>
        /// Get/set skipping Tip Sense
        /// </summary>
        [XmlAttribute]
        public bool IsSkipTipSense { get; set; }

        #endregion
    }
}
