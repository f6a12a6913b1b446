/*
 * Defines the SETSAMPLERATE console command, which takes a device name and a rate in Hz. Execute
 * resolves the device through the base class, parses the rate as an unsigned 32-bit value, logs
 * the attempt, asks the device's sample-rate handler to switch and prints the outcome.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Console = System.Console;
using SourceLevels = System.Diagnostics.SourceLevels;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DomainToken : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        #region Private members

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("SetDeviceSampleRateCommand",
            SourceLevels.Information);

        private static readonly Argument DeviceNameArgument = new MandatoryArgument("device name",
            "Exact name of the device whose sample rate is to be changed.");

        private static readonly Argument RateArgument = new MandatoryArgument("rate",
            "Sample rate, in Hz, that the device is to switch to.");

        #endregion

        public DomainToken()
        {
        }
        public override Cmd Cmd => new Cmd("SETSAMPLERATE", "Sets the sample rate on a specified device.",
            Execute, DeviceNameArgument, RateArgument);

        private void Execute(UserArgumentValues arguments)
        {
            var device = GetExistingDeviceFromArg(arguments);

            // Either failed step below ends the command before anything is logged or requested,
            // and this method prints nothing in those cases.
            if (device == null)
                return;

            if (!arguments.GetUInt32ValueForArgument(RateArgument.Name, out var rate))
                return;

            Tracer.TraceEvent(TraceEventType.Information, 0,
                "Attempting to change the sample rate of {0} to {1} via the command line.", device, rate);

            // The handler's result is kept so its error state and description can be shown on the
            // console.
            var result = device.SampleRateHandler.RequestSetSampleRate(rate);

            // The prefix comes from IsError on the result, for example "Error: " followed by the
            // result's own description text.
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
