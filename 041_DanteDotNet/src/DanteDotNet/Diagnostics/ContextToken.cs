/*
 * Implements a console command that changes a named device's sample rate. ConnectPage resolves the
 * device from the first argument and parses the second as a rate in Hz. It then logs the attempt,
 * submits the request through the device's sample rate handler and prints the outcome. A missing
 * device or an unparsable rate ends the callback before any request is made.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Class that encapsulates an asynchronous task for changing the sample rate.
    internal sealed class ContextToken : Command
    {
        #region Private class data
        
        private static readonly SeverityTraceSource keywordsList = new SeverityTraceSource("SetDeviceSampleRateCommand");
        private static readonly Argument addressInitialized = new MandatoryArgument("device name", "Exact name of the device whose sample rate is to be changed.");
        private static readonly Argument parentLine = new MandatoryArgument("rate", "Sample rate, in Hz, that the device is to switch to.");

        #endregion

        #region ICommand members

        public override Cmd Cmd => new Cmd("SETSAMPLERATE", "Sets the sample rate on a specified device.", ConnectPage, addressInitialized, parentLine);

        #endregion

        #region Private instance methods
        
        private void ConnectPage(UserArgumentValues outputCollection)
        {
            RoutingDevice device = GetExistingDeviceFromArg(outputCollection);
            if (device == null)
                return;

            // The rate is parsed as an unsigned 32-bit value, so a negative or non-numeric
            // argument fails here and nothing is sent.
            if (!outputCollection.GetUInt32ValueForArgument(parentLine.Name, out uint newRate))
                return;

            keywordsList.TraceInformation("Attempting to change the sample rate of {0} to {1} via the command line.", device, newRate);

            SampleRateChangeRequestResult result = device.SampleRateHandler.RequestSetSampleRate(newRate);

            // IsError alone picks the "Error" or "Success" prefix, and ToDescription supplies the
            // rest of the line.
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }

        #endregion
    }
}
