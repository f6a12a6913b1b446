using System.Diagnostics;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// The path's output block (ProcessingBlockType.OutputBlock), written from its callers: the path
    /// block builder TeltanexSerializer makes it, and the direct out block MemoryStack feeds the tone
    /// block from its output slot and follows its output changes. Its one input carries the output of
    /// the path's signal flow (the last block of the processing order), passed on at unity gain.
    /// </summary>
    internal class TreeNode : BitmapSettings
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("OutputProcessingBlock");

        private readonly BuilderInvoker ownerPath;

        /// <summary>
        /// The path's last processing order block, found once the DSP is first allocated.
        /// </summary>
        private BitmapSettings sourceBlock;

        public TreeNode(AssignerRegularity regularity, int regular, Path path, AutoSection autoSection, LedColourType ledColour)
            : base(regularity, regular, autoSection, ledColour, false, false)
        {
            ownerPath = path as BuilderInvoker;
        }

        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                messageList = MenuItemEditor.ClearComponent(new MenuItemEditor.IconEventArgs(ExtractBuilder));
            }
            FollowPathOutput();
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                (messageList as MenuItemEditor)?.NavigateServer();
                messageList = null;
            }
        }

        /// <summary>
        /// Finds the path's signal flow output once, follows its changes, and routes it to the input.
        /// </summary>
        private void FollowPathOutput()
        {
            if (sourceBlock == null)
            {
                sourceBlock = ownerPath?.RebuildAddin();
                if (sourceBlock == null || sourceBlock == this)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Failed to find the signal flow output block for {0} {1}", Regularity, Regular);
                    sourceBlock = null;
                    return;
                }
                sourceBlock.reasonAvailable += OnSourceOutputChanged;
            }
            OnSourceOutputChanged(sourceBlock, 0);
        }

        private void OnSourceOutputChanged(BitmapSettings sender, int output)
        {
            int slot;
            if (output == 0 && sender.EditContext(out slot, 0))
            {
                ToggleConnection(slot, 0);
            }
        }
    }
}
