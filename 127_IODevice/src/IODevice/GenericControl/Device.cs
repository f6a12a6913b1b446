/*
 * Publishes a device's supported classifications as a displayed value and keeps it current. The
 * constructor hands the base a snapshot array of the current classifications, then subscribes to
 * the source's change event so that each later change is pushed to displays.
 */
using System;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{

    public interface ProcessQueueRegistryTree
    {
        FileServiceRegistryTree TestStream(AssignerRegularity urlList, int cancelInitialized);
    }

    public interface FileServiceRegistryTree
    {
        ContextLayoutRegistryTree DeviceDriver { get;set;}
    }

    public sealed class ProjectTokenRegistryTree : FunctionDictionaryRegistryTree
    {
        public ProjectTokenRegistryTree(AssignerRegularity urlList, int cancelInitialized, int parentVersion, ActionCollectionRegistryTree childUrl)
            : base(
            "SupportedDeviceClassifications",
            urlList,
            cancelInitialized,
            parentVersion,
            DisplayAs.Classifications,
            new ClassificationsValueEventArgs(childUrl.SupportedClassifications.ToArray()))
        {
            // The source's event keeps a reference to this handler, so this object stays reachable
            // for as long as it remains subscribed.
            childUrl.namesLength += new EventHandler<DeviceClassificationsEventArgs>(ChangeCommandAndTestStream);
        }

        private void ChangeCommandAndTestStream(object urlList, DeviceClassificationsEventArgs cancelInitialized)
        {
            // Each change sends the event's ConnectWindow value, wrapped in the same argument type
            // the constructor used.
            SendToDisplays(new ClassificationsValueEventArgs(cancelInitialized.ConnectWindow));
        }
    }
}
