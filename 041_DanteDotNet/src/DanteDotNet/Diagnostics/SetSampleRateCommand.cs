/*
 * Handles the SETSAMPLERATE console command. It takes an exact device name and a rate in hertz,
 * writes the attempt to a trace source and asks the device's sample-rate handler to switch to that
 * rate. The handler's result is printed as Success or Error followed by its description.
 */
using System;
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SetSampleRateCommand : Command
    {
        public SetSampleRateCommand() { }

        /// <summary>
        /// The trace source name differs from the class name, so its events appear under
        /// SetDeviceSampleRateCommand.
        /// </summary>
        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("SetDeviceSampleRateCommand", SourceLevels.Information);

        private static readonly Argument deviceNameArg = 
            new MandatoryArgument(
            "device name",
            "Exact name of the device whose sample rate is to be changed.");

        private static readonly Argument rateArg = 
            new MandatoryArgument(
            "rate",
            "Sample rate, in Hz, that the device is to switch to.");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "SETSAMPLERATE", "Sets the sample rate on a specified device.",
                    HandleCommand, deviceNameArg, rateArg);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            if (device == null)
            {
                return;
            }

            UInt32 value;
            // The rate must parse as an unsigned 32-bit value. For example, 48000 passes, while -1
            // or "48k" ends the command with no request sent.
            if (!args.GetUInt32ValueForArgument(rateArg.Name, out value))
            {
                return;
            }

            trace.TraceEvent
                (TraceEventType.Information, 0, 
                "Attempting to change the sample rate of {0} to {1} via the command line.", 
                device, value);

            // The rate is not range-checked here; whether 48000 or any other value is accepted is
            // up to RequestSetSampleRate and shows in its result.
            SampleRateChangeRequestResult result =
                device.SampleRateHandler.RequestSetSampleRate(value);

            Console.WriteLine(
                "{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
