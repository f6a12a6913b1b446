/*
 * Event arguments that carry one OfflineDevice, serializable through a data contract and cloneable
 * through the base ValueEventArgs.
 */
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup
{
    [DataContract]
    public class OfflineDeviceValueEventArgs : ValueEventArgs
    {
        public OfflineDeviceValueEventArgs(OfflineDevice offlineDevice)
        {
            OfflineDevice = offlineDevice;
        }

        /// <summary>
        /// The parameterless form leaves the payload null, which Clone passes over.
        /// </summary>
        public OfflineDeviceValueEventArgs()
        {
            OfflineDevice = null;
        }

        [DataMember]
        public OfflineDevice OfflineDevice { get; private set; }

        /// <summary>
        /// The clone shares the same OfflineDevice instance rather than a copy; that instance
        /// exposes only getters.
        /// </summary>
        public override object Clone()
        {
            OfflineDeviceValueEventArgs clone = (OfflineDeviceValueEventArgs)base.Clone();

            if (OfflineDevice != null)
            {
                clone.OfflineDevice = OfflineDevice;
            }

            return clone;
        }
    }
}
