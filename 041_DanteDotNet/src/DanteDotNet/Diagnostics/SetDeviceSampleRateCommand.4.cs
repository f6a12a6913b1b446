using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Attributes;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    // Sets the sample rate on a specified device
    internal sealed class SetDeviceSampleRateCommand : 
        Command
    {
        public SetDeviceSampleRateCommand()
        {
        }

        // The command trace source
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            typeof(SetDeviceSampleRateCommand).Name, SourceLevels.Information);

        private static readonly Argument deviceNameArg =
            new MandatoryArgument("device name",
                "Exact name of the device whose sample rate is to be changed.");
        private static readonly Argument rateArg =
            new MandatoryArgument("rate",
                "Sample rate, in Hz, that the device is to switch to.");

        // Returns a command whose registration identifies us as a command handler for the command line
        public override Cmd Cmd
        {
            // Returns our command spec
            get
            {
                return new Cmd("SETSAMPLERATE",
                    "Sets the sample rate on a specified device.", SetSampleRate,
                    new[] { deviceNameArg, rateArg });
            }
        }

        // Called when our command string matches and the user is ready to
        // provide 0 or more argument values
        private void SetSampleRate(UserArgumentValues args)
        {
            // Recover the device named by the command line
            RoutingDevice loadedDevice = GetExistingDeviceFromArg(args);
            if (loadedDevice == null)
                return;
            // Will store the rate to which the device should be set
            uint rate;
            // The rate must parse as an unsigned 32-bit integer, in Hz, e.g. 48000.
            if (!args.GetUInt32ValueForArgument(rateArg.Name, out rate))
                return;

            trace.TraceEvent(TraceEventType.Information, 0,
                "Attempting to change the sample rate of {0} to {1} via the command line.",
                loadedDevice, rate);
            SampleRateChangeRequestResult result =
                loadedDevice.SampleRateHandler.RequestSetSampleRate(rate);
            // The outcome is printed from the request result, whether the device accepted the rate
            // or not.
            Console.WriteLine("{0}: {1}",
                result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
