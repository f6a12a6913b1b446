#region Using Directives


using PRIRORA.AudioEngine;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Singleton that listens for the selected path and asks that path's panner to refresh.
    /// </summary>
    internal class StubContext : Singleton<StubContext>
    {
        public StubContext ()
        {
            // The helper is not stored; it stays reachable only through whatever registration
            // AssignerFunction performs.
            new ConnectionHelper ("LisaSelectedPath", AssignerRegularity.Device, 0, 0, HandlePathSelected);
        }


        /// <summary>
        /// Does nothing when the regularity has no parameter id or no path, or when the path's
        /// panner is not a MAD DockingPaneDesigner.
        /// </summary>
        void HandlePathSelected(AssignerRegularity regularity, int regular)
        {
            DeviceParameterId deviceParameter = ClientFactory.ShowBitmap(PartitionProvider.DisposeGroup(OscDeviceType.MAD, regularity));
            if (deviceParameter == null)
            {
                return;
            }
            Path path = DiskLoader.IncreaseProject.FindPath(regularity, regular);
            if (path != null)
            {
                object processingBlock = path.GetProcessingBlock(Path.ProcessingBlockType.Panner);
                var client = processingBlock as DockingPaneDesigner;
                if ((client != null) && (client.AttachMethod == OscDeviceType.MAD))
                {
                    // A null argument is sent with the parameter id.
                    client.UpdateAssembly(deviceParameter, null);
                }
            }
        }
    }
}
