using System;
using System.Management;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// Defines the event data for a hardware detection attempt from the AdapterId.
    /// </summary>
    public class NetAdapterHwDetectionDataEventArgs : EventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="id"></param>
        /// <param name="mob"></param>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <param name="macAddr"></param>
        /// <param name="pnpId"></param>
        public NetAdapterHwDetectionDataEventArgs(NetAdapterId id, ManagementObject mob, string guid, string name, string macAddr, string pnpId)
        {
            Id = id;
            GuidStr = guid;
            NetConnectionIdName = name;
            WmiManagementObject = mob;
            MacAddress = macAddr;
            // A missing PnP ID is stored as the text "null", so PnpId is never null.
            PnpId = pnpId ?? "null";
        }

        /// <summary>
        /// The id.
        /// </summary>
        public NetAdapterId Id { get; private set; }

        /// <summary>
        /// The GUID.
        /// </summary>
        public string GuidStr { get; private set; }

        /// <summary>
        /// The NetConnectionID name.
        /// </summary>
        public string NetConnectionIdName { get; private set; }

        /// <summary>
        /// The MAC address.
        /// </summary>
        public string MacAddress { get; private set; }

        /// <summary>
        /// The PNP device ID.
        /// </summary>
        public string PnpId { get; private set; }

        /// <summary>
        /// The WMI management object describing the hardware interface.
        /// </summary>
        public ManagementObject WmiManagementObject { get; private set; }

        /// <summary>
        /// a string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Name is not quoted, unlike MAC and PnpId.
            return string.Format("Id={0} Name={1} MAC=\"{2}\" PnpId=\"{3}\"", Id, NetConnectionIdName, MacAddress, PnpId);
        }
    }
}
