/*
 * Holds the classification a driver must have to satisfy a link. It stores a new Classification
 * built from the given name with false as the second argument, and tests drivers against it by
 * equality. A driver with a null classification never satisfies the contract.
 */
using System;
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [DataContract]
    public sealed class DeviceLinkingContract
    {
        [DataMember(Name = "DeviceClassification")]
        readonly Classification m_deviceClassification;


        public DeviceLinkingContract(Classification deviceClassification)
        {
            m_deviceClassification = new Classification(deviceClassification.Name, false);
        }

        public Classification DeviceClassification { get { return m_deviceClassification; } }

        public Boolean DeviceIsContractuallyValid(DanteDeviceDriver device)
        {
            var classification = device.Classification;
            return classification != null && classification.Equals(m_deviceClassification);
        }

        public override String ToString()
        {
            return m_deviceClassification.ToString();
        }
    }
}
