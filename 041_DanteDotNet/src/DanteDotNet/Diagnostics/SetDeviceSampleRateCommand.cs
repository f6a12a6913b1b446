/*
 * Console command that changes a routing device's sample rate. It resolves the device, parses the
 * rate in Hz as an unsigned 32-bit integer and traces the attempt. It then passes the rate to the
 * device's SampleRateHandler and prints Error or Success with the result's description.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SetDeviceSampleRateCommand : Command
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(SetDeviceSampleRateCommand), SourceLevels.Information);
        private static readonly Argument deviceNameArg = new MandatoryArgument("device name", "Exact name of the device whose sample rate is to be changed.");
        private static readonly Argument sampleRateArg = new MandatoryArgument("rate", "Sample rate, in Hz, that the device is to switch to.");


        public override Cmd Cmd => new Cmd("SETSAMPLERATE", "Sets the sample rate on a specified device.", Execute, deviceNameArg, sampleRateArg);


        private void Execute(UserArgumentValues args)
        {
            RoutingDevice? device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            // Input that GetUInt32ValueForArgument cannot read ends the command here, before any
            // trace entry or request. This method makes no range check on the rate.
            if (!args.GetUInt32ValueForArgument(sampleRateArg.Name, out uint sampleRate))
            {
                return;
            }

            trace.TraceInformation("Attempting to change the sample rate of {0} to {1} via the command line.", device, sampleRate);

            SampleRateChangeRequestResult result = device.SampleRateHandler.RequestSetSampleRate(sampleRate);

            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
