using System;
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice
{
    /// <summary>Class used by the DeviceHost to communicate the device classifications that are used by the host.</summary>
    [DataContract]
    public class DeviceClassificationsEventArgs : EventArgs
    {
        /// <summary>The classifications that are used by the device host.</summary>
        [DataMember]
        private readonly Classification[] m_classifications;

        /// <summary>Constructor.</summary>
        /// <param name="classifications">The classification that are used by the device host.</param>
        public DeviceClassificationsEventArgs(Classification[] classifications)
        {
            // The array is stored without a copy, so a caller that keeps its reference can still
            // change what the getter clones. A null argument makes the Classifications getter
            // throw on Clone. The field is a data member, so the array is also carried when the
            // event args are serialized.
            m_classifications = classifications;
        }

        /// <summary>Gets the device classifications that are used by the devices attached to the device host.</summary>
        /// <value>The device classifications that are used by the device host.</value>
        public Classification[] Classifications { get { return (Classification[])m_classifications.Clone(); } }
    }
}
