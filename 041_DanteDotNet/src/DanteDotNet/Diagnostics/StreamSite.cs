/*
 * Implements the SetClockingStatusSyncExternal command. ConnectPage resolves the device, parses
 * the syncExt argument as a boolean and logs the attempt. It then submits the change through the
 * device's clocking status handler and prints the result with an Error or Success prefix. A
 * missing device or an unparsable value ends the callback before any request is made.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that encapsulates an asynchronous task for changing the sync external.
    internal sealed class StreamSite : Command
    {
        #region Private class data
        
        private static readonly SeverityTraceSource keywordsList = new SeverityTraceSource("SetClockingStatusSyncExternalCommand");
        private static readonly Argument addressInitialized = new MandatoryArgument("device name", "Exact name of the device whose clocking status sync external is to be changed.");
        /// <summary>
        /// ConnectPage reads the value by this argument's Name, so the name here and the lookup
        /// stay matched.
        /// </summary>
        private static readonly Argument valuesSet = new MandatoryArgument("syncExt", "Sync External boolean state that the device is to switch to.");

        #endregion

        #region ICommand members

        public override Cmd Cmd => new Cmd("SetClockingStatusSyncExternal", "Sets the clocking status sync external on a specified device.", ConnectPage, addressInitialized, valuesSet);

        #endregion

        #region Private instance methods
        
        private void ConnectPage(UserArgumentValues outputCollection)
        {
            RoutingDevice device = GetExistingDeviceFromArg(outputCollection);
            if (device == null)
                return;

            if (!outputCollection.GetBoolValueForArgument(valuesSet.Name, out bool syncExt))
                return;

            keywordsList.TraceInformation("Attempting to change the clocking status sync external of {0} to {1} via the command line.", device, syncExt);

            // Sync external goes through its own handler method but returns the same
            // ClockStatusChangeRequestResult type as the preferred-master command and is reported
            // the same way.
            ClockStatusChangeRequestResult result = device.ClockingStatusHandler.RequestClockingControlSetSyncExternal(syncExt);

            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }

        #endregion
    }
}
