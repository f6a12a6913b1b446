/*
 * Singleton that owns the hardware Computer, the list of sensor readers and the timer that drives
 * them. The constructor chooses readers by product family and subscribes to each one's events.
 * Init enables the GPU, opens the computer, lets the readers find their sensors, starts a
 * 10-second timer and registers console commands. Each tick refreshes all hardware and then
 * updates every reader. Reader messages bubble up from the status notifier to the reader and then
 * to this class's m_messageEventHandler. Public getters query CPU temperature and disk load on
 * demand.
 */
namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Timers;
    using PRIRORA.CmdInterp;
    using NetworkTypes;
    using OpenHardwareMonitor.Hardware;
    using Severity;
    using UtilsLib;

    public class HardwareMonitor : Singleton<HardwareMonitor>
    {
        /// <summary>
        /// One visitor instance is reused on every tick.
        /// </summary>
        private readonly UpdateVisitor updateVisitor = new UpdateVisitor();
        private readonly Computer myComputer;
        /// <summary>
        /// Created in Init, so it stays null until Init runs.
        /// </summary>
        private Timer updateTimer;
        /// <summary>
        /// Filled only in the constructor. Init and each tick iterate it, so an empty list just
        /// means ticks refresh hardware and nothing more.
        /// </summary>
        private readonly List<SensorReader> sensors;

        /// <summary>
        /// Receives every reader's status message, re-raised with the monitor as sender.
        /// </summary>
        public EventHandler<MsgEventArgs> m_messageEventHandler;

        /// <summary>
        /// Readers are only created on a console or when pretending to be on one. Otherwise the sensor list
        /// stays empty and ticks only refresh hardware.
        /// </summary>
        public HardwareMonitor()
        {
            // The GPU is not enabled here. Init turns it on before Open.
            this.myComputer = new Computer()
                          {
                              MainboardEnabled = true,
                              CPUEnabled = true,
                              HDDEnabled = true,
                          };
            this.sensors = new List<SensorReader>();

            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                // The Live family watches CPU temperature at 85 and 93, the fan with a null name
                // and the default 300 and 1 thresholds, and VCC3V with 3.1 and 2.9.
                if (Options.Options.IsLiveFamily)
                {
                    FppTemperatureSensorReader sr = new FppTemperatureSensorReader(85, 93);
                    sr.m_messageEventHandler += (s, e) => DeployQueue(s, e);
                    this.sensors.Add(sr);

                    FanspeedSensorReader fsr = new FanspeedSensorReader(null);
                    fsr.m_messageEventHandler += (s, e) => DeployQueue(s, e);
                    this.sensors.Add(fsr);

                    VoltageSensorReader v3r = new VoltageSensorReader("VCC3V", 3.1f, 2.9f);
                    v3r.m_messageEventHandler += (s, e) => DeployQueue(s, e);
                    this.sensors.Add(v3r);
                }
                else if (Options.Options.IsBroadcastFamily)
                {
                    // The Broadcast family watches CPU temperature at 85 and 93 and GPU
                    // temperature at 90 and 120.
                    FppTemperatureSensorReader sr = new FppTemperatureSensorReader(85, 93);
                    sr.m_messageEventHandler += (s, e) => DeployQueue(s, e);
                    this.sensors.Add(sr);

                    GpuTemperatureSensorReader gsr = new GpuTemperatureSensorReader(90, 120);
                    gsr.m_messageEventHandler += (s, e) => DeployQueue(s, e);
                    this.sensors.Add(gsr);
                }
            }
        }

        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("HardwareMonitor");
        /// <summary>
        /// Re-raises a reader's message with this monitor as sender, using the copy-then-check
        /// pattern.
        /// </summary>
        private void DeployQueue(object sender, MsgEventArgs e)
        {
            var handler = m_messageEventHandler; if(handler!=null) handler(this, e);
        }
        /// <summary>
        /// Timer callback, fired every 10 seconds once Init has started the timer.
        /// </summary>
        private void updateTimer_MyTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                // The debug name is cleared in finally, so it is removed even when the tick
                // throws.
                ThreadManager.AddAndSetDebugName("TimerTick");

                // Hardware is refreshed before the readers update, so they read values from this
                // tick.
                this.myComputer.Accept(this.updateVisitor);
                foreach (var sensorReader in this.sensors)
                {
                    sensorReader.Update();
                }

            }
            catch (System.Exception ex)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "TimerTick failed with {0}", ex);
                // When unhandled exceptions terminate the process the exception is rethrown. Otherwise it is only logged and
                // the timer keeps firing.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    // in ProductionOrDevelopment, we still want the timer to keep going, but maybe in a broken state, so we don't re-throw
                    // in TestMode/ServerMode, we want to stop everything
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
            // Backs the ShowSensors console command, which lists what the visitor finds on the
            // whole computer.
            FindSensorsVisitor visitor = new FindSensorsVisitor();
            this.myComputer.Accept(visitor);

            if (visitor.Found.Count == 0)
            {
                Console.WriteLine("Cannot find any sensors");
            }
            else
            { 
                foreach (ISensor sensor in visitor.Found)
                {
                    Console.WriteLine("Hardware: {0}, Type {1}, Name {2}", sensor.Hardware.HardwareType,
                        sensor.SensorType,
                        sensor.Name);
                }
            }
        }
        private void printValues()
        {
            foreach (var sensorReader in this.sensors)
            {
                var readings = sensorReader.GetCurrentReadings();
                for (int i = 0; i < readings.Count; i++)
                {
                    // Null entries are skipped, so the printed index still matches the reading's
                    // position in the list.
                    if (readings[i] != null)
                    {
                        string valueFormat = new SensorValueFormats().GetValueOrDefault(readings[i].SensorType);
                        // {0} is the value, {1} the label and {2} the index. For example, label L,
                        // index 0 and temperature 45.5 print "L 0: 45.50C".
                        Console.WriteLine(string.Format("{1} {2}: " + valueFormat, readings[i].Value, sensorReader.Label, i));
                    }
                }
            }
        }
        private void PromptIO()
        {
            // Groups the two diagnostic commands under HwMon and registers them with the
            // interpreter singleton.
            var net = new CmdLevel("HwMon", "Hardware Monitor");
            net.AddCmd(new Cmd("ShowSensors", "Prints all enabled sensors in hardware, including those we are not reading", new CmdDelegate(this.ShowSensors)));
            net.AddCmd(new Cmd("PrintValues", "Prints the current values of all sensors we are reading", new CmdDelegate(this.printValues)));
            Singleton<Interp>.Instance.AddCmd(net);
        }

        /// <summary>
        /// Searches only the hardware listed directly in myComputer.Hardware, not sub-hardware, and
        /// logs a warning when nothing matches.
        /// </summary>
        private IEnumerable<ISensor> GetSensors(HardwareType hardwareType, SensorType sensorType)
        {
            var hardwares = this.myComputer.Hardware.Where(componentType => componentType.HardwareType == hardwareType);
            // Count enumerates the query. The returned sequence is deferred, so each later
            // enumeration re-runs the filter against current hardware.
            if (hardwares.Count() == 0)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, $"Failed to find {hardwareType} hardware type.");
            }
            var sensors = hardwares.SelectMany(hardware => hardware.Sensors).Where(sensor => sensor.SensorType == sensorType);
            if (sensors.Count() == 0)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, $"Failed to find {sensorType} sensor type.");
            }

            return sensors;
        }

        /// <summary>
        /// The CPU package temperature, else the mean of the cores that have a reading; null when
        /// no CPU temperature sensor exists.
        /// </summary>
        public float? GetFppCpuTemperatureValue()
        {
            float? cpuTemperatureValue = null;

            var sensors = GetSensors(HardwareType.CPU, SensorType.Temperature);
            // Matches the exact sensor name "CPU Package". If that sensor exists, its value is
            // returned even when null.
            var packageSensor = sensors.FirstOrDefault(sensu => sensu.Name == "CPU Package");
            if (packageSensor != null)
            {
                cpuTemperatureValue = packageSensor.Value;
            }
            else if (sensors.Count() > 0)
            {
                // Average over nullable values returns null when none has a value. Cores at 50 and
                // 54 give 52.
                cpuTemperatureValue = sensors.Where(sensu => sensu.Value.HasValue).Average(sensu => sensu.Value);
            }

            return cpuTemperatureValue;
        }

        /// <summary>
        /// The load of each disk that has a reading.
        /// </summary>
        public float[] GetFppHddPercentageValues()
        {
            // Returns an empty array when no disk load sensor exists or none has a value.
            return GetSensors(HardwareType.HDD, SensorType.Load)
                .Where(sensor => sensor.Value.HasValue)
                .Select(sensu => sensu.Value.Value)
                .ToArray();
        }

        public void Init()
        {
            // amd GPU
            myComputer.GPUEnabled = true;

            // GPUEnabled is set before Open so the GPU hardware is included when the computer
            // opens.
            myComputer.Open();
            // One refresh before the readers look up their sensors, so the first values are
            // already filled in.
            myComputer.Accept(this.updateVisitor);

            foreach (SensorReader sr in this.sensors)
            {
                // Each reader receives the opened computer. This must come after Open, or there is
                // no hardware to search.
                sr.FindSensorsAndAdd(myComputer);
            }

            // 10000 ms is 10 seconds. AutoReset defaults to true, so the timer keeps repeating.
            this.updateTimer = new Timer(10000);
            this.updateTimer.Elapsed += new ElapsedEventHandler(this.updateTimer_MyTimer);
            this.updateTimer.Enabled = true;

            // Console commands are registered last, after sensors and the timer are ready.
            this.PromptIO();
        }
    }
}
