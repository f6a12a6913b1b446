/*
 * Implements a console command that sets a device's clocking preferred-master flag. ConnectPage
 * resolves the device from the first argument and parses the second as a boolean. It logs the
 * attempt and submits the change through the device's clocking status handler. The returned
 * ClockStatusChangeRequestResult is printed with an Error or Success prefix, while a missing
 * device or unparsable boolean ends the call with no request.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that encapsulates an asynchronous task for changing the clocking status preferred master.
    internal sealed class LineInvoker : Command
    {
        #region Private class data
        
        private static readonly SeverityTraceSource keywordsList = new SeverityTraceSource("SetClockingStatusPreferredMasterCommand");
        private static readonly Argument addressInitialized = new MandatoryArgument("device name", "Exact name of the device whose clocking status preferred master is to be changed.");
        private static readonly Argument valuesSet = new MandatoryArgument("preferredMaster", "Preferred Master boolean state that the device is to switch to.");

        #endregion

        #region ICommand members

        /// <summary>
        /// The keyword is mixed case, unlike keywords such as SETSAMPLERATE, and the expression
        /// body builds a new Cmd on every read of this property.
        /// </summary>
        public override Cmd Cmd => new Cmd("SetClockingStatusPreferredMaster", "Sets the clocking status preferred master on a specified device.", ConnectPage, addressInitialized, valuesSet);

        #endregion

        #region Private instance methods
        
        private void ConnectPage(UserArgumentValues outputCollection)
        {
            RoutingDevice device = GetExistingDeviceFromArg(outputCollection);
            if (device == null)
                return;

            // The boolean is only examined once a device has been found, so a bad device name
            // stops the command before the flag is parsed.
            if (!outputCollection.GetBoolValueForArgument(valuesSet.Name, out bool preferredMaster))
                return;

            keywordsList.TraceInformation("Attempting to change the clocking status preferred master of {0} to {1} via the command line.", device, preferredMaster);

            ClockStatusChangeRequestResult result = device.ClockingStatusHandler.RequestClockingControlSetPreferredMaster(preferredMaster);

            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }

        #endregion
    }
}
