/*
 * Singleton that reacts to the per-console LisaSelectedPath control. For each selected regularity
 * and regular number, it finds the Lisa selection parameter and the matching path. When that
 * path's pan block is attached to Lisa, it sends the parameter to the block with a null argument.
 */
#region Using Directives


using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.UtilsLib;

#endregion

namespace AudioServer
{
    internal class StubContext : Singleton<StubContext>
    {
        public StubContext ()
        {
            new ConnectionHelper ("LisaSelectedPath", AssignerRegularity.PerConsole, 0, 0, HandlePathSelected);
        }


        void HandlePathSelected(AssignerRegularity regularity, int regular)
        {
            DeviceParameterId deviceParameter = LisaChannelConfigurer.GetSelectionParameterId(PartitionProvider.DisposeGroup(OscDeviceType.Lisa, regularity));
            // No selection parameter for this group means there is nothing to send.
            if (deviceParameter == null)
            {
                return;
            }
            Path path = PRIRORA.AudioServer.Common.PathLib.PathBuilder.Instance.PathStore.FindPath(regularity, regular);
            if (path != null)
            {
                object processingBlock = path.GetProcessingBlock(Path.ProcessingBlockType.PanBlock);
                var client = processingBlock as DockingPaneDesigner;
                // Blocks of any other type, or attached to any other device, are skipped.
                if ((client != null) && (client.AttachMethod == OscDeviceType.Lisa))
                {
                    client.UpdateAssembly(deviceParameter, null);
                }
            }
        }
    }
}
