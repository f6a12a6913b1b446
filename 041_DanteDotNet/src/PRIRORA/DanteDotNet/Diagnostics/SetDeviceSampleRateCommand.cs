/*
 * Implements the SETSAMPLERATE diagnostic command, which asks a device to switch to a given sample
 * rate in hertz. Execute finds the device, parses the rate and traces the attempt. It then sends
 * the request through the device's sample rate handler and prints the result's description,
 * labelled as an error or a success.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class SetDeviceSampleRateCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        /// <summary>
        /// A single trace source is shared by every run of the command and reports at Information
        /// level and above.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SetDeviceSampleRateCommand", System.Diagnostics.SourceLevels.Information);

        private static readonly Argument deviceNameArgument = new MandatoryArgument("device name",
            "Exact name of the device whose sample rate is to be changed.");

        private static readonly Argument sampleRateArgument = new MandatoryArgument("rate",
            "Sample rate, in Hz, that the device is to switch to.");

        public override Cmd Cmd =>
            new Cmd("SETSAMPLERATE", "Sets the sample rate on a specified device.", Execute, deviceNameArgument, sampleRateArgument);

        private void Execute(UserArgumentValues args)
        {
            var currentTarget = GetExistingDeviceFromArg(args);
            // A missing device ends the command before the rate argument is read.
            if (currentTarget == null)
                return;

            // The rate must parse as an unsigned 32-bit integer, for example 48000; negative or
            // non-numeric text ends the command without a request.
            if (!args.GetUInt32ValueForArgument(sampleRateArgument.Name, out var sampleRate))
                return;

            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Information, 0,
                "Attempting to change the sample rate of {0} to {1} via the command line.",
                currentTarget, sampleRate);

            var result =
                currentTarget.SampleRateHandler.RequestSetSampleRate(sampleRate);
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success",
                result.ToDescription());
        }
    }
}
