using System;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command that, when executed, requests the sample rate to be set on a particular device
    /// </summary>
    internal sealed class DatabaseServiceDriveConverter : Command
    {
        #region Static Fields

        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("SetDeviceSampleRateCommand", SourceLevels.Information);

        static readonly Argument deviceNameArgument =
            new MandatoryArgument(
                "device name",
                "Exact name of the device whose sample rate is to be changed.");

        /// <summary>
        /// The rate is given in Hz, for example 48000.
        /// </summary>
        static readonly Argument sampleRate =
            new MandatoryArgument(
                "rate",
                "Sample rate, in Hz, that the device is to switch to.");

        #endregion

        #region Constructors

        public DatabaseServiceDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        public override Cmd Cmd =>
            new Cmd(
                "SETSAMPLERATE",
                "Sets the sample rate on a specified device.",
                Execute,
                deviceNameArgument,
                sampleRate);

        #endregion

        #region Instance Methods

        /// <summary>
        /// Start the set sample rate process.
        /// </summary>
        /// <param name="args"> The arguments for the command. Contains the name of the device whose sample rate is to be changed alongside the sample rate desired. </param>
        void Execute(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(
                args);

            if (device == null)
            {
                return;
            }

            // The rate must parse as an unsigned 32-bit integer; anything else ends the command
            // silently here.
            if (!args.GetUInt32ValueForArgument(
                    sampleRate.Name,
                    out uint rate))
            {
                return;
            }

            // The attempt is traced before the request so it is recorded even if the request then
            // fails.
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Attempting to change the sample rate of {0} to {1} via the command line.",
                device,
                rate);

            // Any check of whether the device supports this rate is left to the handler, and its
            // result reports the outcome.
            SampleRateChangeRequestResult result = device.SampleRateHandler.RequestSetSampleRate(rate);

            Console.WriteLine("{0}: {1}",
                              result.IsError() ? "Error" : "Success",
                              result.ToDescription());
        }

        #endregion
    }
}
