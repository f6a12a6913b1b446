#region Using directives


#endregion

namespace SyncCard
{
    /// <summary>
    ///   Base struct for port messages. Saves you typing so much.
    /// </summary>
    public class OutlineFactoryPaneSite : SelectionScopePaneSite
    {
        /// <summary>
        /// These are sequential codes, not bits, so RebuildNode cannot detect childHandler (0x00)
        /// at all.
        /// </summary>
        public enum EmulatorScopePaneSite : byte
        {
            childHandler             = 0x00,
            sessionPosition        = 0x01,
            idInstance              = 0x02,
        }

        public OutlineFactoryPaneSite(byte childHandler)
        {
            this.childHandler = childHandler;
        }

        /// <summary>
        ///   Raw message data.
        /// </summary>
        public byte SearchServer
        {
            get { return childHandler; }
        }
    }
}
