/*
 * Implements the SYSTEMRESET command. It resolves a named device, parses a mode from the
 * SystemResetMode enum, logs a warning and sends the reset request. Either failed argument step
 * ends the callback without sending anything, and no result is printed after the request.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that encapuslates asynchronous requesting of a system reset.
    internal sealed class ImageContext : Command
    {
        #region Private class data

        private static readonly SeverityTraceSource keywordsList = new SeverityTraceSource("DeviceSystemResetCommand");
        private static readonly Argument addressInitialized = new MandatoryArgument("device name", "Exact name of the device to which a system reset instruction is to be sent.");
        /// <summary>
        /// The help text is built from Enum.GetNames when the type is initialised, so every
        /// SystemResetMode member is listed without editing this string.
        /// </summary>
        private static readonly Argument rootOptions = new MandatoryArgument("mode", $"System reset mode to undertake; options are: {Enum.GetNames(typeof(SystemResetMode)).AsString(false, false, ", ")}.");

        #endregion

        #region Private instance methods

        private void ConnectPage(UserArgumentValues outputCollection)
        {
            var device = GetExistingDeviceFromArg(outputCollection);

            if (device == null)
                return;

            if (!outputCollection.GetEnumValueForArgument<SystemResetMode>(rootOptions.Name, out var resetMode))
                return;

            // This trace uses Warning level with event id 0, where the other setter commands here
            // use TraceInformation.
            keywordsList.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Sending system reset command to {0} with mode {1}.", device, resetMode);

            device.RequestSystemReset(resetMode, "CmdCallback");
        }

        #endregion

        #region ICommand implementation

        public override Cmd Cmd => new Cmd("SYSTEMRESET", "Sends a system reset command to a device.", ConnectPage, addressInitialized, rootOptions);

        #endregion
    }
}
