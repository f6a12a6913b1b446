/*
 * Registers the SETSAMPLERATE command, which takes a device name and a rate in Hz. Run first
 * resolves an existing device and then reads the rate as an unsigned 32-bit value. If either step
 * fails, Run returns without printing anything itself. Otherwise it traces the attempt, asks the
 * device's sample-rate handler for the change, and prints "Error" or "Success" with the handler's
 * description of the result.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Diagnostics;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>Changes a device sample rate.</summary>
    /// <remarks>Rough and ready implementation, no validation of args/responses etc.</remarks>
    internal sealed class SetDeviceSampleRateCommand : Command
    {
        /// <summary>Trace source to report progress with.</summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SetDeviceSampleRateCommand", SourceLevels.Information);

        /// <summary>
        /// Its help text is specific to this command, unlike the shared device-name argument that
        /// other diagnostics commands use.
        /// </summary>
        private static readonly Argument DeviceNameArg = new MandatoryArgument("device name", "Exact name of the device whose sample rate is to be changed.");

        /// <summary>
        /// The value is taken as whole hertz, so a rate such as 48000 is passed to the handler
        /// unchanged.
        /// </summary>
        private static readonly Argument SampleRateArg = new MandatoryArgument("rate", "Sample rate, in Hz, that the device is to switch to.");

        /// <summary>
        /// Gets the definition of the command itself.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SETSAMPLERATE", "Sets the sample rate on a specified device.", this.Run, DeviceNameArg, SampleRateArg);
            }
        }

        /// <summary>
        /// Invoked when the command is run.
        /// </summary>
        /// <param name="args">Arguments for command.</param>
        private void Run(UserArgumentValues args)
        {
            var device = this.GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            uint requestedSampleRate;
            // If the rate can't be read as a uint, the command stops before anything is traced or
            // sent.
            if (!args.GetUInt32ValueForArgument(SampleRateArg.Name, out requestedSampleRate))
            {
                return;
            }

            TraceSource.TraceEvent(TraceEventType.Information, 0, "Attempting to change the sample rate of {0} to {1} via the command line.", device, requestedSampleRate);
            // The handler's result is used right away, so it describes the request rather than any
            // later confirmation from the device.
            var result = device.SampleRateHandler.RequestSetSampleRate(requestedSampleRate);
            // The label comes from IsError on the result, and the text that follows comes from
            // ToDescription, for both outcomes.
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
