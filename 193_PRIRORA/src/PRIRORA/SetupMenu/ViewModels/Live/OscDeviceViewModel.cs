/*
 * Holds one OSC device's identity, display position, name, type, address, ports and enabled flag
 * for display. All members except DeviceIndex raise a property-change notification when set.
 * DeviceIndex identifies the device for selection, and DeviceDisplayIndex sets its position in the
 * list.
 */
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public class OscDeviceViewModel : UIFramework.ViewModel
    {
        #region [Fields]

        private string name;

        private OscDeviceType deviceType;

        private string ipAddress;

        /// <summary>
        /// Ports are kept as strings, exactly as supplied, and are neither parsed nor range-checked
        /// here.
        /// </summary>
        private string incomingPort;

        private string hostRxPort;

        private bool deviceEnabled;

        private int deviceDisplayIndex;

        private int deviceIndex;

        #endregion

        #region [Ctor]

        public OscDeviceViewModel(int deviceIndex, int deviceDisplayIndex, string name, OscDeviceType deviceType,
            string ipAddress, string incomingPort, string hostRxPort, bool deviceEnabled)
        {
            // The constructor assigns through the properties, so every property except DeviceIndex
            // raises its change notification during construction.
            DeviceIndex = deviceIndex;
            DeviceDisplayIndex = deviceDisplayIndex;
            Name = name;
            DeviceType = deviceType;
            IpAddress = ipAddress;
            IncomingPort = incomingPort;
            HostRxPort = hostRxPort;
            DeviceEnabled = deviceEnabled;
        }

        #endregion

        #region [Properties]

        /// <summary>
        /// Unlike the other setters, this one raises no notification. A bound view would not see a
        /// later change to it.
        /// </summary>
        public int DeviceIndex
        {
            get
            {
                return deviceIndex;
            }

            set
            {
                deviceIndex = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public OscDeviceType DeviceType
        {
            get
            {
                return deviceType;
            }

            set
            {
                deviceType = value;
                OnPropertyChanged("DeviceType");
            }
        }

        public string IpAddress
        {
            get
            {
                return ipAddress;
            }

            set
            {
                ipAddress = value;
                OnPropertyChanged("IpAddress");
            }
        }

        public string IncomingPort
        {
            get
            {
                return incomingPort;
            }

            set
            {
                incomingPort = value;
                OnPropertyChanged("IncomingPort");
            }
        }

        public string HostRxPort
        {
            get
            {
                return hostRxPort;
            }

            set
            {
                hostRxPort = value;
                OnPropertyChanged("HostRxPort");
            }
        }

        public bool DeviceEnabled
        {
            get
            {
                return deviceEnabled;
            }

            set
            {
                deviceEnabled = value;
                OnPropertyChanged("DeviceEnabled");
            }
        }

        /// <summary>
        /// Only orders devices in a list. Two devices may share a value; the code here does not
        /// prevent it.
        /// </summary>
        public int DeviceDisplayIndex
        {
            get
            {
                return deviceDisplayIndex;
            }

            set
            {
                deviceDisplayIndex = value;
                OnPropertyChanged("DeviceDisplayIndex");
            }
        }

        #endregion
    }
}
