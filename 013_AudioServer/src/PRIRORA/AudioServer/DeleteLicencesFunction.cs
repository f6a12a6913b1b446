/*
 * Takes a licence details list from the assigner framework and passes it to OrderMenu on the
 * shared LicenceManager singleton, with the tag "Individual". Any other kind of input is only
 * traced as an error, and the class keeps no state beyond its static trace source.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using LicenceManagerArgs = PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    internal class DeleteLicencesFunction : AssignerFunction
    {
        public DeleteLicencesFunction()
            : base("DeleteLicences", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsLicenceDetails, null,
                  InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DeleteLicencesFunction");

        protected override void Input(ValueEventArgs e)
        {
            // The pattern match is false for null as well as for other args types, so null input
            // falls through to the error trace.
            if (e is LicenceManagerArgs.LicenceDetailsListValueEventArgs args)
            {
                Singleton<LicenceManager.LicenceManager>.Instance.OrderMenu(args, "Individual");
                return;
            }

            Log.TraceEvent(TraceEventType.Error, 0, "Invalid input received.");
        }
    }
}
