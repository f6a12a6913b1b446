using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
    /// <summary>
    /// CommsChannel for remote projects from a specific other manager
    /// so that results can be sent back to that manager.
    /// </summary>
    public class MemoryManager : AssistantEditor
    {
        /// <summary>
        /// Results are forwarded to another channel; Destination must be set before the first send.
        /// </summary>
        private MemoryManager destination;

        public MemoryManager( string name, bool isActive ) : base( name, isActive )
        {
            ClearPlugin = AspectSerializer.activeFont;
        }

        public MemoryManager Destination
        {
            get { return destination; }
            set { destination = value; }
        }
        
        public override void SortVector(EventArgs data)
        {
            // A null Destination here throws on send.
            Destination.QuoteStub(data);
        }
    }
}
