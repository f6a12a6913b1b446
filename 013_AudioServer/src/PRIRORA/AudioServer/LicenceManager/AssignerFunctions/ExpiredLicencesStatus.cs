/*
 * Defines a boolean status that starts at false. It is published through a switch-type assigner
 * function named ExpiredLicencesStatus, with three labels running from short to long, no storage,
 * no grouping and a red base colour.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.LicenceManager.AssignerFunctions
{
    public class ExpiredLicencesStatus : BoolGenericFunction
    {
        public ExpiredLicencesStatus()
            : base(BoolValueEventArgs.False, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction("ExpiredLicencesStatus", AssignerRegularity.PerConsole, 0, 0,
                             new[] { "ExpL", "ExpLics", "Expired Licences" }, this),
                         new NoGenericStorage(this), new NoGenericGrouping(this));
            GenericAssignerFunction.SetBaseColour(LedColourType.Red, true);
        }

        /// <summary>
        /// Left empty, so a change of value drives no hardware from this class.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
