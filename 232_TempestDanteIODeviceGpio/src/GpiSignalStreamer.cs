/*
 * Bridges a Dante device's GPIO switch parameter into the Gpi routing layer on the input side. A
 * MEF-exported provider hands out the imported GpiSignalStreamer as the device signal streamer.
 * GpiInputDriver takes the first switch parameter of its DeviceIO and subscribes to its updates.
 * Each update is logged and turned into a one-entry GpioCollection that is pushed through
 * ApplyStates. If the DeviceIO has no switch parameter, no handler is attached and the driver
 * never applies states.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Routing.Streaming;

#endregion

namespace TempestDante.IODevice.Gpio
{
    /// <summary>
    ///     This class provides a Dante GPI SignalStreamer, as a Gpi routable IO interface.
    /// </summary>
    [Export(typeof (IProvidesDanteDeviceSignalStreamer))]
    internal sealed class DanteGpiSignalStreamerProvider : IProvidesDanteDeviceSignalStreamer
    {
        /// <summary>
        /// MEF supplies the GpiSignalStreamer through this constructor, and the provider exposes
        /// that same instance unchanged.
        /// </summary>
        [ImportingConstructor]
        private DanteGpiSignalStreamerProvider(GpiSignalStreamer signalStreamer)
        {
            SignalStreamer = signalStreamer;
        }

        #region IProvidesDanteDeviceSignalStreamer implementation

        public IStreamsSignalTypes SignalStreamer { get; private set; }

        #endregion
    }

    /// <summary>
    ///     This class provides a Gpi routable IO driver, that sources Gpi streams of single channels.
    /// </summary>
    internal sealed class GpiInputDriver : InputDriverBase
    {
        private static readonly SeverityTraceSource _traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Gpio.InputDriver", SourceLevels.Information);

        private readonly SwitchDeviceParameter _stateParameter;

        public GpiInputDriver(DeviceIO deviceIO) : base(1)
        {
            DeviceIO = deviceIO;
            // Only the first SwitchDeviceParameter is used and any others are ignored;
            // FirstOrDefault yields null when there is none.
            _stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();

            if (StateParameter != null)
            {
                StateParameter.ValueUpdated += HandleStateParameterValueUpdated;
            }
        }

        private SwitchDeviceParameter StateParameter
        {
            get { return _stateParameter; }
        }

        #region IRoutableIO implementation

        public DeviceIO DeviceIO { get; private set; }

        public override int Index
        {
            // The index is read from the underlying network IO on each access rather than stored.
            get { return DeviceIO.NetIO.Index; }
        }

        #endregion

        /// <summary>
        ///     Event handler for receiving DeviceParameter changes and updating routable state
        /// </summary>
        private void HandleStateParameterValueUpdated(object sender, EventArgs e)
        {
            // States is read before ApplyStates runs, so the log shows the state prior to this
            // update.
            _traceSource.TraceInformation(string.Format("Received GPI Input data from Dante device address '{0}' {1}",
                NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address), States));

            ApplyStates(CreateGpioCollection());
        }

        private GpioCollection CreateGpioCollection()
        {
            // The single Gpio is numbered 1, the only number GpoOutputDriver accepts; a
            // FormattedValue of true maps to On and false maps to Off.
            return new GpioCollection(new PRIRORA.NetworkTypes.GpioLib.Gpio(1,
                StateParameter.FormattedValue
                    ? PRIRORA.NetworkTypes.GpioLib.Gpio.State.On
                    : PRIRORA.NetworkTypes.GpioLib.Gpio.State.Off));
        }
    }
}
