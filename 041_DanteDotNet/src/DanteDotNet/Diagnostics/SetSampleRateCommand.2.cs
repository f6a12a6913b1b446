/*
 * Changes a named device's sample rate from the command line. Execute resolves the device through
 * the inherited GetExistingDeviceFromArg and parses the rate as an unsigned 32-bit value. It
 * records a user-action trace, then hands the rate to the device's SampleRateHandler. Finally it
 * prints the returned result as Error or Success, followed by its description.
 */
using PRIRORA.CmdInterp;

using System;
using System.ComponentModel.Composition;

using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class SetSampleRateCommand : Command
    {
        public SetSampleRateCommand() : base()
        {
        }

        private static readonly Argument deviceNameArg = new MandatoryArgument("device name",
                                                                               "Exact name of the device whose sample rate is to be changed.");
        private static readonly Argument rateArg       = new MandatoryArgument("rate",
                                                                               "Sample rate, in Hz, that the device is to switch to.");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SETSAMPLERATE",
                               "Sets the sample rate on a specified device.",
                               Execute,
                               deviceNameArg,
                               rateArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);

            // A null device ends the command, and this method prints nothing for it.
            if (device == null)
            {
                return;
            }

            uint sampleRate;

            // A missing or unparsable rate also returns here, and this method prints nothing for
            // that case either.
            if (!args.GetUInt32ValueForArgument(rateArg.Name, out sampleRate))
            {
                return;
            }

            // The trace is written before the request, so the attempt is logged even if the
            // request throws.
            SeverityTraces.UserActionTrace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                                      0,
                                                      "Attempting to change the sample rate of {0} to {1} via the command line.",
                                                      device,
                                                      sampleRate);

            var result = device.SampleRateHandler.RequestSetSampleRate(sampleRate);

            // Only IsError on the result chooses the prefix. The text after the colon is the
            // result's ToDescription.
            Console.WriteLine("{0}: {1}",
                              result.IsError() ? "Error" : "Success",
                              result.ToDescription());
        }
    }
}
