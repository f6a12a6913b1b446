/*
 * Implements SETSAMPLERATE. It resolves the named device, reads the new rate in Hz as an unsigned
 * 32-bit number, logs the attempt, and passes the rate to the device's sample-rate handler. The
 * handler's result is printed as "Error" or "Success" followed by its description. If either
 * lookup fails, the command ends before any request is made.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class ContextResolver : Command
    {
        private static readonly SeverityTraceSource uriAvailable = new SeverityTraceSource("SetDeviceSampleRateCommand", SourceLevels.Information);

        private static readonly Argument nextContainer = new MandatoryArgument("device name", "Exact name of the device whose sample rate is to be changed.");

        private static readonly Argument activeManager = new MandatoryArgument("rate", "Sample rate, in Hz, that the device is to switch to.");

        public ContextResolver()
        {
            
        }

        public override Cmd Cmd
        {
            get { return new Cmd("SETSAMPLERATE", "Sets the sample rate on a specified device.", EnableDeployment, nextContainer, activeManager); }
        }

        private void EnableDeployment(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            if (device == null)
                return;

            uint newSampleRate;
            // A rate that cannot be read as a uint stops the command, and no change is requested.
            if (!args.GetUInt32ValueForArgument(activeManager.Name, out newSampleRate))
                return;

            uriAvailable.TraceEvent(TraceEventType.Information, 0, "Attempting to change the sample rate of {0} to {1} via the command line.", device, newSampleRate);

            SampleRateChangeRequestResult result = device.SampleRateHandler.RequestSetSampleRate(newSampleRate);
            // IsError() on the result selects the "Error" prefix; any other result prints as
            // "Success".
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
