#region Using directives



#endregion

namespace SyncCard
{
    /// <summary>
    ///   Base struct for port messages. Saves you typing so much.
    /// </summary>
    public class LineTypePaneSite : SelectionScopePaneSite
    {
        /// <summary>
        /// These are one-bit flags, meant to be tested one at a time with RebuildNode.
        /// </summary>
        public enum RegistrySerializerPaneSite : byte
        {
            childHandler            = 0x01,
            sessionPosition     = 0x02,
            idInstance              = 0x04,
            userDataAvailable          = 0x08,
            containerInstance      = 0x10,
            nameHandle             = 0x20,
            firstVersion           = 0x40,
            nameLength      = 0x80,
        }

        public LineTypePaneSite(byte childHandler)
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
