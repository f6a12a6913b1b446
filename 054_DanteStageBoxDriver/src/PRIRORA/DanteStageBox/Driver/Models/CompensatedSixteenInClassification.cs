using PRIRORA.TempestDante.IODevice;
using SolteRen;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.DanteStageBox.Driver.Models
{
    /// <summary>
    /// 
    /// A device classification instance 16 In Compensated StageBox.
    /// 
    /// </summary>
    public sealed class CompensatedSixteenInClassification
        : SixteenInClassification
    {
        /// <summary>
        /// Constructor, takes no arguments.
        /// </summary>
        public CompensatedSixteenInClassification ()
            : base("16 In Dante Stage Box (Compensated)")
        {
        }

        /// <summary>
        /// Return the default name for the device
        /// </summary>
        public override string DefaultName
        {
            // A fixed default name. It is the same for every device of this model until the user
            // renames it.
            get { return "PRIRORA-NetIO-SBi16-Comp"; }
        }
    }
}
