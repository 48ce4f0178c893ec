using Agilent.Exquisitor.Compact.Infrastructure.Operations;

namespace Agilent.Exquisitor.Compact.BlueJay.Operations.HSM
{
    /// <summary>
    /// Run heater profile operation
    /// </summary>
    public class RunHeaterProfile : TipsOperation
    {
        /// <summary>
        /// Initial RunHeaterProfile instance
        /// </summary>
        public RunHeaterProfile()
            : base()
        {
            // This overrides the pipette default from TipsOperation; PCRFile is the only field
            // this class adds.
            Module = ModuleName.HEATER_SHAKER_MAGHET;
            m_description = "Run heater profile";
            m_name = "Run heater profile";
        }

        #region Properties

        /// <summary>
        /// PCR temperature profile file
        /// </summary>
        public string PCRFile { get; set; }

        #endregion

    }
}
