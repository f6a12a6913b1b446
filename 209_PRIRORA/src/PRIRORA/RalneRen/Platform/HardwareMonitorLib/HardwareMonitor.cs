/*
 * Owns the OpenHardwareMonitor Computer, chooses which sensor readers to run, and polls them on a
 * timer. The constructor picks readers by product family, and only when running on a console or
 * pretending to; it chains each reader's messages into m_messageEventHandler. Init must run after
 * construction: it opens the hardware, takes a first reading, lets each reader find its sensors,
 * starts a 10-second timer and registers console commands. Each tick refreshes all hardware values
 * and then updates every reader. Disk add or remove events set a flag so that the next tick
 * re-enumerates the HDDs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.NetworkTypes;
using OpenHardwareMonitor.Hardware;
using Options;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using IHardware = OpenHardwareMonitor.Hardware.IHardware;
using ISensor = OpenHardwareMonitor.Hardware.ISensor;

namespace PRIRORA.RalneRen.Platform.HardwareMonitorLib
{
    public class HardwareMonitor : Singleton<HardwareMonitor>
    {
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource(nameof(HardwareMonitor));

        private readonly Computer m_computer;
        private Timer m_timer;

        private readonly List<SensorReader> m_sensorReaders;
        private readonly UpdateVisitor m_updateVisitor = new UpdateVisitor();
        /// <summary>
        /// Set by disk events and consumed by the next tick, so several disk changes between ticks
        /// cause a single HDD refresh.
        /// </summary>
        private bool m_shouldToggle;
        
        public EventHandler<MsgEventArgs> m_messageEventHandler;
        
        public HardwareMonitor()
        {
            var disks = FileSystemFuncs.DiskMgr;
            disks.DiskAddHandler += OnDiskChanged;
            disks.DiskRemHandler += OnDiskChanged;
            
            m_computer = new Computer
            {
                MainboardEnabled = true,
                CPUEnabled = true,
                GPUEnabled = true,
                HDDEnabled = true
            };
            m_sensorReaders = new List<SensorReader>();
            // Off a console, and without pretending, no readers are created, so ticks only refresh
            // hardware values and PrintValues prints nothing.
            if (TempestUtils.ProcessUtil.IsOnAConsole || TempestUtils.ProcessUtil.PretendOnAConsole)
            {
                if (Options.Options.IsLiveFamily)
                {
                    var cpuTemperatureSensorReader = new FppTemperatureSensorReader(93f, 96f);
                    cpuTemperatureSensorReader.m_messageEventHandler += OnSensorMessage;
                    m_sensorReaders.Add(cpuTemperatureSensorReader);

                    var fanTachSensorReader = new FanspeedSensorReader(null);
                    fanTachSensorReader.m_messageEventHandler += OnSensorMessage;
                    m_sensorReaders.Add(fanTachSensorReader);

                    var 
                        vccSensorReader = new VoltageSensorReader("VCC3V", warningThreshold: 3.1f, errorThreshold: 2.9f);
                    // If the reader built for "VCC3V" has no sensors, a reader for "3VCC" with the
                    // same 3.1 and 2.9 thresholds replaces it, and the first one is dropped
                    // without being subscribed to.
                    if (vccSensorReader.Sensors.Count == 0)
                    {
                        vccSensorReader = new VoltageSensorReader("3VCC", warningThreshold: 3.1f, errorThreshold: 2.9f);
                    }
                    vccSensorReader.m_messageEventHandler += OnSensorMessage;
                    m_sensorReaders.Add(vccSensorReader);
                }
                else if (Options.Options.IsBroadcastFamily)
                {
                    bool onI7_4790S = global::PRIRORA.RalneRen.Platform.DeploymentStackDriveConverter.AddCommand();
                    s_trace.TraceEvent(TraceEventType.Information, 0, "We are " + (onI7_4790S ? "" : "not ") + "running on i7-4790S, so cpu throttling temperature is " + (onI7_4790S ? "92C" : "100C"));
                    // The returned flag selects CPU thresholds of 85 and 88 when true, otherwise
                    // 93 and 96.
                    float cpuThrottlingTemperature = onI7_4790S ? 85 : 93;
                    float cpuPanicTemperature = onI7_4790S ? 88 : 96;

                    var cpuTemperatureSensorReader = new FppTemperatureSensorReader(cpuThrottlingTemperature, cpuPanicTemperature);
                    cpuTemperatureSensorReader.m_messageEventHandler += OnSensorMessage;
                    m_sensorReaders.Add(cpuTemperatureSensorReader);

                    var gpuTemperatureSensorReader = new GpuTemperatureSensorReader(warningThreshold: 90f, errorThreshold: 120f);
                    gpuTemperatureSensorReader.m_messageEventHandler += OnSensorMessage;
                    m_sensorReaders.Add(gpuTemperatureSensorReader);
                }
            }
        }

        private void OnDiskChanged(string option)
        {
            m_shouldToggle = true;
        }

        private void OnSensorMessage(object sender, MsgEventArgs e)
        {
            m_messageEventHandler?.Invoke(this, e);
        }

        private void OnTimerTick(object src, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TimerTick");
                if (m_shouldToggle)
                {
                    m_shouldToggle = false;
                    
                    // Disable then reenable the HDD's so the list of known disks can be refreshed.
                    m_computer.HDDEnabled = false;
                    m_computer.HDDEnabled = true;
                }
                // Values are refreshed through the visitor before the readers update, so each
                // reader sees readings taken on this tick.
                m_computer.Accept(m_updateVisitor);
                foreach (var sensorReader in m_sensorReaders)
                {
                    sensorReader.Update();
                }
            } 
            catch (Exception excep) 
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "TimerTick failed with {0}", excep);
                // Otherwise the exception is only traced and swallowed, so the timer keeps firing
                // on later ticks.
                if (UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        private void ShowSensors()
        {
            var visitor = new FindSensorsVisitor();
            m_computer.Accept(visitor);
            if (visitor.Found.Count == 0)
            {
                Console.WriteLine("Cannot find any sensors");
                return;
            }
            foreach (var sensor in visitor.Found)
            {
                Console.WriteLine("Hardware: {0}, Type {1}, Name {2}", sensor.Hardware.HardwareType, sensor.SensorType, sensor.Name);
            }
        }

        private void PrintValues()
        {
            foreach (var reader in m_sensorReaders)
            {
                var readings = reader.GetCurrentReadings();
                // The index i advances past null readings too, so the printed number matches the
                // reading's position in the reader's list.
                for (int i = 0; i < readings.Count; i++)
                {
                    if (readings[i] != null)
                    {
                        string f = new SensorValueFormats().GetValueOrDefault(readings[i].SensorType);
                        // Argument 0 is the value, used by the per-type format text that is
                        // appended after the label (argument 1) and the index (argument 2).
                        Console.WriteLine(string.Format("{1} {2}: " + f, readings[i].Value, reader.Label, i));
                    }
                }
            }
        }

        private IEnumerable<ISensor> GetSensors(HardwareType hardwareType, SensorType sensorType)
        {
            var hardwares = m_computer.Hardware.Where(componentType => componentType.HardwareType == hardwareType);
            // Both checks only trace a warning, and the possibly empty sequence is still returned;
            // because it is lazy, Count() and every later caller each re-enumerate it.
            if (hardwares.Count() == 0)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"Failed to find {hardwareType} hardware type.");
            }
            var sensors = hardwares.SelectMany(hardware => hardware.Sensors).Where(sensor => sensor.SensorType == sensorType);
            if (sensors.Count() == 0)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"Failed to find {sensorType} sensor type.");
            }
            
            return sensors;
        }

        public float? GetFppCpuTemperatureValue()
        {
            float? cpuTemperatureValue = null;

            var sensors = GetSensors(HardwareType.CPU, SensorType.Temperature);
            // The "CPU Package" sensor wins whenever it is present, even if its value is null;
            // otherwise the mean of the sensors that have values is used.
            var packageSensor = sensors.FirstOrDefault(sensu => sensu.Name == "CPU Package");
            if (packageSensor != null)
            {
                cpuTemperatureValue = packageSensor.Value;
            }
            else if (sensors.Count() > 0)
            {
                // If every sensor has a null value, the nullable Average over an empty sequence
                // yields null, which is also the result when there are no CPU temperature sensors
                // at all.
                cpuTemperatureValue = sensors.Where(sensu => sensu.Value.HasValue).Average(sensu => sensu.Value);
            }

            return cpuTemperatureValue;
        }

        public float[] GetFppHddPercentageValues()
        {
            // Returns the HDD load values and skips sensors without a value, giving an empty array
            // when none are found.
            return GetSensors(HardwareType.HDD, SensorType.Load)
                .Where(sensor => sensor.Value.HasValue)
                .Select(sensu => sensu.Value.Value)
                .ToArray();
        }

        private void AddCommands()
        {
            CmdLevel addin = new CmdLevel("HwMon", "Hardware Monitor");
            addin.AddCmd(new Cmd("ShowSensors", "Prints all enabled sensors in hardware, including those we are not reading", ShowSensors));
            addin.AddCmd(new Cmd("PrintValues", "Prints the current values of all sensors we are reading", PrintValues));
            Interp.Instance.AddCmd(addin);
        }

        public void Init()
        {
            // Open must come before the first Accept and before FindSensorsAndAdd, so that the
            // hardware and its sensors exist and hold values when the readers look them up.
            m_computer.Open();
            m_computer.Accept(m_updateVisitor);
            foreach (var sensorRead in m_sensorReaders)
            {
                sensorRead.FindSensorsAndAdd(m_computer);
            }
            // The interval is in milliseconds, so readers update every 10 seconds; the timer
            // starts only after every reader has found its sensors.
            m_timer = new Timer(10000);
            m_timer.Elapsed += OnTimerTick;
            m_timer.Enabled = true;
            AddCommands();
        }
    }
}
