// Stand-in for OpenHardwareMonitorLib's OpenHardwareMonitor.Hardware types (hardware, sensor and
// visitor interfaces, the Computer root), with a plain in-memory hardware tree instead of the
// machine's sensor chips.
using System.Collections.Generic;
using System.Linq;

namespace OpenHardwareMonitor.Hardware
{
    public enum HardwareType
    {
        Mainboard,
        SuperIO,
        CPU,
        RAM,
        GpuNvidia,
        GpuAti,
        TBalancer,
        Heatmaster,
        HDD
    }

    public enum SensorType
    {
        Voltage,
        Clock,
        Temperature,
        Load,
        Fan,
        Flow,
        Control,
        Level,
        Factor,
        Power,
        Data,
        SmallData
    }

    public interface IVisitor
    {
        void VisitComputer(IComputer computer);
        void VisitHardware(IHardware hardware);
        void VisitSensor(ISensor sensor);
        void VisitParameter(IParameter parameter);
    }

    public interface IElement
    {
        /// <summary>Hands this element to the visitor.</summary>
        void Accept(IVisitor visitor);

        /// <summary>Hands each child element to the visitor.</summary>
        void Traverse(IVisitor visitor);
    }

    public interface IComputer : IElement
    {
        IHardware[] Hardware { get; }
    }

    public interface IHardware : IElement
    {
        string Name { get; }
        HardwareType HardwareType { get; }
        IHardware[] SubHardware { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    public interface ISensor : IElement
    {
        IHardware Hardware { get; }
        SensorType SensorType { get; }
        string Name { get; }
        float? Value { get; }
        IParameter[] Parameters { get; }
    }

    public interface IParameter : IElement
    {
        ISensor Sensor { get; }
        string Name { get; }
        float Value { get; }
    }

    /// <summary>
    /// The hardware of the machine the program runs on. Empty here: tests attach hardware with
    /// Attach, and Computer.Open sees what is attached then.
    /// </summary>
    public static class Machine
    {
        private static readonly List<IHardware> s_hardware = new List<IHardware>();

        public static void Attach(IHardware hardware)
        {
            lock (s_hardware)
                s_hardware.Add(hardware);
        }

        public static void DetachAll()
        {
            lock (s_hardware)
                s_hardware.Clear();
        }

        internal static IHardware[] Snapshot()
        {
            lock (s_hardware)
                return s_hardware.ToArray();
        }
    }

    /// <summary>
    /// A hardware node whose sensor values are set by its owner (the machine stand-in's chips).
    /// </summary>
    public class Hardware : IHardware
    {
        private readonly List<IHardware> m_subHardware = new List<IHardware>();
        private readonly List<ISensor> m_sensors = new List<ISensor>();

        public Hardware(string name, HardwareType hardwareType)
        {
            Name = name;
            HardwareType = hardwareType;
        }

        public string Name { get; private set; }
        public HardwareType HardwareType { get; private set; }
        public IHardware[] SubHardware { get { return m_subHardware.ToArray(); } }
        public ISensor[] Sensors { get { return m_sensors.ToArray(); } }

        /// <summary>Number of Update calls, the refreshes a reader of this node asked for.</summary>
        public int UpdateCount { get; private set; }

        public void AddSubHardware(IHardware hardware) { m_subHardware.Add(hardware); }

        public Sensor AddSensor(string name, SensorType sensorType, float? value)
        {
            var sensor = new Sensor(this, name, sensorType) { Value = value };
            m_sensors.Add(sensor);
            return sensor;
        }

        public void Update() { UpdateCount++; }

        public void Accept(IVisitor visitor) { visitor.VisitHardware(this); }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in m_subHardware)
                hardware.Accept(visitor);
            foreach (ISensor sensor in m_sensors)
                sensor.Accept(visitor);
        }
    }

    public class Sensor : ISensor
    {
        public Sensor(IHardware hardware, string name, SensorType sensorType)
        {
            Hardware = hardware;
            Name = name;
            SensorType = sensorType;
        }

        public IHardware Hardware { get; private set; }
        public SensorType SensorType { get; private set; }
        public string Name { get; private set; }
        public float? Value { get; set; }
        public IParameter[] Parameters { get { return new IParameter[0]; } }

        public void Accept(IVisitor visitor) { visitor.VisitSensor(this); }

        public void Traverse(IVisitor visitor) { }
    }

    /// <summary>
    /// The root of the hardware tree: Open takes the machine's hardware of the enabled kinds.
    /// </summary>
    public class Computer : IComputer
    {
        private IHardware[] m_hardware = new IHardware[0];

        public bool MainboardEnabled { get; set; }
        public bool CPUEnabled { get; set; }
        public bool GPUEnabled { get; set; }
        public bool HDDEnabled { get; set; }
        public bool RAMEnabled { get; set; }

        public IHardware[] Hardware { get { return m_hardware; } }

        public void Open()
        {
            m_hardware = Machine.Snapshot().Where(IsEnabled).ToArray();
        }

        public void Close()
        {
            m_hardware = new IHardware[0];
        }

        private bool IsEnabled(IHardware hardware)
        {
            switch (hardware.HardwareType)
            {
                case HardwareType.Mainboard:
                case HardwareType.SuperIO:
                    return MainboardEnabled;
                case HardwareType.CPU:
                    return CPUEnabled;
                case HardwareType.GpuNvidia:
                case HardwareType.GpuAti:
                    return GPUEnabled;
                case HardwareType.HDD:
                    return HDDEnabled;
                case HardwareType.RAM:
                    return RAMEnabled;
                default:
                    return false;
            }
        }

        public void Accept(IVisitor visitor) { visitor.VisitComputer(this); }

        public void Traverse(IVisitor visitor)
        {
            foreach (IHardware hardware in m_hardware)
                hardware.Accept(visitor);
        }
    }
}
