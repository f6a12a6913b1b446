/*
 * Pushes licence details from the LicenceManager out to the displays. The constructor subscribes
 * to the manager's query event. Each raised event that carries a LicenceDetailsListValueEventArgs
 * is traced with its item count and then passed on through SendToDisplays. Input from the assigner
 * side is ignored, so data only flows from the manager to the displays.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.LicenceManager;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using LicenceManagerArgs = PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    internal class DisplayLicenceDetailsFunction : AssignerFunction
    {
        public DisplayLicenceDetailsFunction(LicenceManager.LicenceManager manager)
               : base("DisplayLicenceDetails", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsLicenceDetails, null,
                  InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // The manager must be non-null, because subscribing dereferences it. Each instance
            // built on the same manager adds its own handler, so two instances would each send
            // every list.
            manager.query += OnLicenceDetailsQueried;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("DisplayLicenceDetailsFunction");

        /// <summary>
        /// Events with any other args type, or with null args, are traced as errors and are not
        /// forwarded.
        /// </summary>
        private void OnLicenceDetailsQueried(object sender, EventArgs e)
        {
            if (e is LicenceManagerArgs.LicenceDetailsListValueEventArgs detailsListValueEventArgs)
            {
                Log.TraceEvent(TraceEventType.Information, 0,
                    $"Sending {detailsListValueEventArgs.LicenceDetailList.Count} licence details to displays");
                SendToDisplays(detailsListValueEventArgs);
                return;
            }

            Log.TraceEvent(TraceEventType.Error, 0, "Invalid input received.");
        }

        /// <summary>
        /// Left empty because displays are fed only from the manager's query event.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
