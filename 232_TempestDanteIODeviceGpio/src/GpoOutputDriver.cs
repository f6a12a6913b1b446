/*
 * Sends routed Gpo states to a Dante device's GPIO switch parameter. GpoOutputDriver keeps the
 * first switch parameter of its DeviceIO. On UpdateHardware, it logs the current States and
 * forwards each non-null Gpio entry numbered 1 as an on/off request to that parameter.
 */
#region

using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

#endregion

namespace TempestDante.IODevice.Gpio
{
    /// <summary>
    ///     This class provides a Gpo routable IO driver, that sinks Gpo streams of single channels.
    /// </summary>
    internal sealed class GpoOutputDriver : OutputDriverBase
    {
        private static readonly SeverityTraceSource _traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Gpio.OutputDriver", SourceLevels.Information);

        private readonly SwitchDeviceParameter _stateParameter;

        public GpoOutputDriver(DeviceIO deviceIO) : base(1)
        {
            DeviceIO = deviceIO;
            // Without a switch parameter this stays null, and routed states are then ignored.
            _stateParameter = deviceIO.DeviceParameters.OfType<SwitchDeviceParameter>().FirstOrDefault();
        }

        private SwitchDeviceParameter StateParameter
        {
            get { return _stateParameter; }
        }

        #region IRoutableIO implementation

        public DeviceIO DeviceIO { get; private set; }

        public override int Index
        {
            get { return DeviceIO.NetIO.Index; }
        }

        #endregion
        protected override void UpdateHardware()
        {
            _traceSource.TraceInformation(string.Format("Updating Dante device address '{0}' GPO states with {1}",
                NetManager.Instance.Domains.Lookup(DeviceIO.NetIO.Address), States));

            foreach (var g in States.GpioList.WhereNotNull())
            {
                // Gpio numbers are 1-based. For example, Number 1 gives i = 0 and is applied,
                // while Number 2 (i = 1) and Number 0 (i = -1) are skipped, so only one channel is
                // ever driven.
                var i = g.Number - 1;
                if (i < 0 || i >= 1 || StateParameter == null) continue;

                // A status of On requests true and any other status requests false; several
                // entries numbered 1 each send their own request, in list order.
                StateParameter.RequestSet(g.Status == PRIRORA.NetworkTypes.GpioLib.Gpio.State.On);
            }
        }
    }
}
