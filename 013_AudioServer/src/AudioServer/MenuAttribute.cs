/*
 * Value type that pairs a ControlStream choice with a processing block type and exposes both
 * through get-only properties.
 */
namespace AudioServer
{
    internal struct MenuAttribute
    {
        public enum ControlStream
        {
            captionID,
            firstAddress,
            rootLog,
            namesMap,
        }

        private PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType blockType;
        private ControlStream controlStream;

        /// <summary>
        /// blockType is InvalidBlock when a caller supplies only the stream.
        /// </summary>
        public MenuAttribute(ControlStream controlStream, PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType blockType = PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType.InvalidBlock )
        {
            this.controlStream = controlStream;
            this.blockType = blockType;
        }

        public ControlStream ConnectToolbox => controlStream;

        public PRIRORA.AudioServer.PathLib.Path.ProcessingBlockType SortStore => blockType;
    }
}
