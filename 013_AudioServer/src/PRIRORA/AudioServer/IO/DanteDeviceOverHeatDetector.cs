using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.IO
{
    /// <summary>
    /// Exported as a server bootstrap component that tracks which temperature sensors on each Dante
    /// device are overheating. Every temperature-change event from the sensor monitor is handled
    /// under one lock. When a device's first sensor starts overheating, a persistent status bar
    /// warning is sent if the device asks for announcements, and a trace warning is written
    /// otherwise. Sensors are removed from the device's list when they stop overheating.
    /// </summary>
    [Export(typeof(PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent))]
    public class DanteDeviceOverHeatDetector : PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponent
    {
        /// <summary>
        /// This is used to hold a list of the temperature sensor driver objects that are overheating,
        /// per device.
        /// </summary>
        private readonly Dictionary<DanteDeviceDriver, List<TemperatureSensorDriver>> _currentOverHeatings =
            new Dictionary<DanteDeviceDriver, List<TemperatureSensorDriver>>();

        /// <summary>
        /// Serialises every read and write of _currentOverHeatings across concurrent temperature
        /// events.
        /// </summary>
        private readonly object
            _dictionaryLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        private DanteDeviceOverHeatDetector()
        {
            // Subscribed once at construction and never detached, so the detector keeps receiving
            // events for as long as the monitor holds it.
            TemperatureSensorMonitor.Instance.DeviceTemperatureChanged += OnDeviceTemperatureChanged;
        }

        /// <summary>
        /// Used to trace the messages in this class.
        /// </summary>
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("IO.DanteDeviceOverHeatDetector");

        private void OnDeviceTemperatureChanged(object sender, TemperatureSensorEventArgs eventArgs)
        {
            PriroraAssert.Assert(eventArgs != null, "eventArgs != null");
            PriroraAssert.Assert(eventArgs.DeviceDriver != null, "eventArgs.DeviceDriver != null");
            PriroraAssert.Assert(eventArgs.SensorDriver != null, "eventArgs.SensorDriver != null");

            lock (_dictionaryLock)
            {
                if (eventArgs.SensorDriver.IsOverHeating)
                {
                    if (!_currentOverHeatings.ContainsKey(eventArgs.DeviceDriver))
                    {
                        _currentOverHeatings.Add(eventArgs.DeviceDriver, new List<TemperatureSensorDriver>());
                    }

                    // The count is checked before the sensor is added, so the warning goes out
                    // only when a device goes from no overheating sensors to one. For example, two
                    // sensors overheating give one message, and repeated events from an already
                    // listed sensor give none.
                    if (_currentOverHeatings[eventArgs.DeviceDriver].Count == 0 &&
                        eventArgs.DeviceDriver.ShouldAnnounceOverheating)
                    {
                        StatusBarLib.StatusBar.SendMessage(
                            new WarningMsgEventArgs(eventArgs.DeviceDriver.Name + " is overheating.",
                                                    NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Persistent,
                                                    Guid.Empty));
                    }
                    else if (_currentOverHeatings[eventArgs.DeviceDriver].Count == 0)
                    {
                        Trace.TraceEvent(TraceEventType.Warning, 0, $"{eventArgs.DeviceDriver.Name} is overheating.");
                    }

                    if (!_currentOverHeatings[eventArgs.DeviceDriver].Contains(eventArgs.SensorDriver))
                    {
                        // The Contains check keeps each sensor listed once, however many
                        // overheating events it reports.
                        _currentOverHeatings[eventArgs.DeviceDriver].Add(eventArgs.SensorDriver);
                    }
                }
                else
                {
                    // The device entry stays in the dictionary with an empty list once its last
                    // sensor cools down, so the next overheating sensor announces again.
                    if (_currentOverHeatings.ContainsKey(eventArgs.DeviceDriver))
                    {
                        if (_currentOverHeatings[eventArgs.DeviceDriver] != null)
                        {
                            if (_currentOverHeatings[eventArgs.DeviceDriver].Contains(eventArgs.SensorDriver))
                            {
                                _currentOverHeatings[eventArgs.DeviceDriver].Remove(eventArgs.SensorDriver);
                            }
                        }
                    }
                }
            }
        }
    }
}
