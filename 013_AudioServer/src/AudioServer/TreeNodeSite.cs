using PRIRORA.AudioServer.PathLib;

namespace AudioServer
{
    /// <summary>
    /// A path meter's source, as a meter source selector (CommandLoader) holds it: where the meter takes its
    /// feed, and the processing block type that feed is read from where the mode names one.
    /// </summary>
    internal class TreeNodeSite
    {
        /// <summary>
        /// How the path meter finds its feed (TeltanexDesigner.ViewFile): the path's input block and input,
        /// the path's feed block, or the meter slot or the output of the block of the given type.
        /// </summary>
        public enum ViewDesigner
        {
            Unassigned,
            Assigned,
            AssginedIndependntly,
            AssignedIndependentlyReversed
        }

        public TreeNodeSite(ViewDesigner checkComponent, Path.ProcessingBlockType cleanAspect)
        {
            CheckComponent = checkComponent;
            CleanAspect = cleanAspect;
        }

        public ViewDesigner CheckComponent { get; }

        public Path.ProcessingBlockType CleanAspect { get; }
    }
}
