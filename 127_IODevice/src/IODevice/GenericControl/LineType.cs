using PRIRORA.SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.Linq;


namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Return serialization of supported device type to client
    /// </summary>
    public sealed class LineType : ServerConverter
    {
        /// <summary>
        /// Create a new supported classifications command
        /// </summary>
        public LineType(AssignerRegularity owner, int section, int index, TreeNodeDictionary host)
            : base("SupportedDeviceClassifications", owner, section, index, DisplayAs.Other, new ClassificationsValueEventArgs(host.SupportedClassifications.ToArray()))
        {
            // Later changes carry their classifications in the event, so no reference to the host
            // is kept.
            host.queryLength += OnSupportedClassificationsChanged;
        }


        /// <summary>
        /// Push updated supported classifications to all connected clients
        /// </summary>
        void OnSupportedClassificationsChanged(object sender, DeviceClassificationsEventArgs e)
        {
            // The event's classifications are sent as they arrive, replacing what displays
            // received at construction.
            SendToDisplays(new ClassificationsValueEventArgs(e.DeployCommand));
        }
    }
}
