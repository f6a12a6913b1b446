/*
 * Records the link between an offline device entry and a real device driver. A linking contract
 * fixes the classification a driver must have, and resolution data remembers the id and name of
 * the driver last stored. ResolveDevices keeps only distinct drivers that meet the contract and
 * maps each one to a Resolution. That Resolution stays Indeterminate until some resolution data
 * has been recorded. Only the contract and the resolution data are serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [DataContract]
    sealed class DeviceLink : IDeviceLink
    {
        [DataMember(Name = "DeviceLinkingContract")]
        readonly DeviceLinkingContract m_deviceLinkingContract;

        [DataMember(Name = "DeviceResolutionData")]
        DeviceResolutionData m_deviceResolutionData = DeviceResolutionData.Empty;

        /// <summary>
        /// Not serialized, so it starts false after deserialization; it becomes true once any
        /// driver passed to UpdateResolutionData is online and is never cleared.
        /// </summary>
        Boolean m_hasEverBeenOnline;


        public DeviceLink(DeviceLinkingContract deviceLinkingContract)
        {
            m_deviceLinkingContract = deviceLinkingContract;
        }

        public DeviceLink(DanteDeviceDriver device) : this(new DeviceLinkingContract(device.Classification))
        {
            UpdateResolutionData(device);
        }

        /// <summary>
        /// Data-contract deserialization skips field initialisers, so a payload without
        /// DeviceResolutionData would leave the field null and HasEverResolved would throw when
        /// calling Equals on it.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            if (m_deviceResolutionData == null)
            {
                m_deviceResolutionData = DeviceResolutionData.Empty;
            }
        }

        public DeviceLinkingContract Contract { get { return m_deviceLinkingContract; } }

        public DeviceResolutionData ResolutionData { get { return m_deviceResolutionData; } }

        public DeviceSettings LinkSettings
        {
            get
            {
                var result = new DeviceSettings
                {
                    Classification = Contract.DeviceClassification
                };

                if (ResolutionData != null)
                {
                    result.Id = ResolutionData.DeviceId;
                    result.Name = ResolutionData.DeviceName;
                }

                return result;
            }
        }

        /// <summary>
        /// Empty has a null id and name, so this is true only once a stored driver had a non-null
        /// id or name.
        /// </summary>
        public Boolean HasEverResolved { get { return !ResolutionData.Equals(DeviceResolutionData.Empty); } }

        public void UpdateResolutionData(DanteDeviceDriver device)
        {
            m_deviceResolutionData = new DeviceResolutionData(device);
            m_hasEverBeenOnline |= device.IsOnline;
        }

        public Boolean DeviceIsContractuallyValid(DanteDeviceDriver device)
        {
            return Contract.DeviceIsContractuallyValid(device);
        }

        public Dictionary<DanteDeviceDriver, Resolution> ResolveDevices(IEnumerable<DanteDeviceDriver> devices)
        {
            return devices.Distinct()
                          .Where(DeviceIsContractuallyValid)
                          .ToDictionary(device => device, GetResolution);
        }

        /// <summary>
        /// Example: before any resolution every valid driver maps to Indeterminate; afterwards the
        /// stored id and name decide the flags.
        /// </summary>
        Resolution GetResolution(DanteDeviceDriver device)
        {
            return !HasEverResolved ? Resolution.Indeterminate : ResolutionData.ResolveDevice(device);
        }
    }
}
