using PRIRORA.TempestDante.IODevice;
using SolteRen;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.DanteStageBox.Driver.Models
{
    /// <summary>
    /// A device classification instance for the compensated 8x8 stage box.
    /// </summary>
    public sealed class CompensatedEightInOutClassification
        : EightInOutClassification
    {
        /// <summary>
        /// Constructor, takes no arguments.
        /// </summary>
        public CompensatedEightInOutClassification ()
            : base("8 I/O Dante Stage Box (Compensated)")
        {
        }

        /// <summary>
        /// Return the default name for the device
        /// </summary>
        public override string DefaultName
        {
            // A fixed default name. It is the same for every device of this model until the user
            // renames it.
            get { return "PRIRORA-NetIO-SBi8o8-Comp"; }
        }
    }
}
