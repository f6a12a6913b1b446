using System.Collections.Generic;
using OpenHardwareMonitor.Hardware;

namespace PRIRORA.TalbeVik.HardwareMonitorLib
{
    /// <summary>
    /// Visitor that collects every sensor matching all of the filters given; a null filter matches
    /// anything, so with no filters every sensor in the tree is collected.
    /// </summary>
    public class FindSensorsVisitor : IVisitor
    {
        public void VisitComputer(IComputer computer)
        {
            // Traverse hands each hardware node back to this visitor, so the search reaches every
            // sensor without the caller walking the tree.
            computer.Traverse(this);
        }

        public void VisitHardware(IHardware hardware)
        {
            // Recursing into the hardware's own Traverse is what reaches sub-hardware and the
            // sensors beneath it.
            hardware.Traverse(this);
        }

        // VisitHardWare above calls this method
        public void VisitSensor(ISensor sensor)
        {
            // we need to compare more than the hardware we are reading, whether it be Mainboard, GPU or other hardware - we need to compare the sensor types as well - 
            // for example GPU has Load, Temperature and Clock sensors
            if (Name == sensor.Name || Name == null)
            {
                // need to compare against interface type and my type, if not the same then kick out
                if (SensorType != sensor.SensorType && SensorType != null)
                {
                    return;
                }

                // Reads sensor.Hardware, so a sensor must carry its owning hardware for this check
                // not to fail.
                if (HardwareType != sensor.Hardware.HardwareType && HardwareType != null)
                {
                    return;
                }

                // Found is never cleared, so reusing one visitor for a second Accept adds
                // duplicates.
                Found.Add(sensor);
            }
        }

        public void VisitParameter(IParameter parameter)
        {
        }

        private string m_name;

        /// <summary>
        /// Nulls here mean "don't filter"; Found starts empty so callers can test Count after
        /// Accept.
        /// </summary>
        public FindSensorsVisitor(string name = null, SensorType? sensorType = null, HardwareType? hardwareType = null)
        {
            Name = name;
            SensorType = sensorType;
            HardwareType = hardwareType;
            Found = new List<ISensor>();
        }

        public string Name
        {
            private get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        // HardwareType is defined in the IHardware interface
        private HardwareType? m_hardwareType;
        public HardwareType? HardwareType
        {
            private get
            {
                return m_hardwareType;
            }
            set
            {
                m_hardwareType = value;
            }
        }

        private SensorType? m_sensorType;
        public SensorType? SensorType
        {
            private get
            {
                return m_sensorType;
            }
            set
            {
                m_sensorType = value;
            }
        }

        private List<ISensor> m_found;
        public List<ISensor> Found
        {
            get
            {
                return m_found;
            }
            private set
            {
                m_found = value;
            }
        }
    }
}
