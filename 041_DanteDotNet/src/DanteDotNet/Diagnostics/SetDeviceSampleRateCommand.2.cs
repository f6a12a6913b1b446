/*
 * Defines SETSAMPLERATE, which resolves the device, parses the rate as an unsigned 32-bit number
 * of hertz and traces the attempt. It then asks the device's sample rate handler to switch. The
 * handler's result is printed at once, labelled "Error" or "Success" and followed by its
 * description.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Changes the sample rate of a clock.
    /// </summary>
    internal sealed class SetDeviceSampleRateCommand : Command
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("SetDeviceSampleRateCommand", SourceLevels.Information);

        private static readonly Argument DeviceNameArg = new MandatoryArgument("device name",
            "Exact name of the device whose sample rate is to be changed.");

        /// <summary>
        /// Per its help text, the rate is given in Hz, for example 48000 rather than 48.
        /// </summary>
        private static readonly Argument RateArg = new MandatoryArgument("rate",
            "Sample rate, in Hz, that the device is to switch to.");

        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SETSAMPLERATE", "Sets the sample rate on a specified device.", Execute,
                    DeviceNameArg,
                    RateArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null) return;

            uint rate;
            // Input that is not an unsigned 32-bit integer, such as "-1" or "48k", fails here and
            // ends the command before any request.
            if (!args.GetUInt32ValueForArgument(RateArg.Name, out rate)) return;

            Trace.TraceEvent(TraceEventType.Information, 0,
                "Attempting to change the sample rate of {0} to {1} via the command line.",
                device, rate);

            // Whether a given rate is accepted is decided by the handler, and the answer comes
            // back in the result rather than as an exception here.
            var result = device.SampleRateHandler.RequestSetSampleRate(rate);

            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
