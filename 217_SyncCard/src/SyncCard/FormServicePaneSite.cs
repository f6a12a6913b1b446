#region Using directives


#endregion

namespace SyncCard
{
    /// <summary>
    ///   Base struct for port messages. Saves you typing so much.
    /// </summary>
    public class FormServicePaneSite : SelectionScopePaneSite
    {
        /// <summary>
        /// Seven one-bit flags, with 0x80 unused. Test them with RebuildNode from the base class.
        /// </summary>
        public enum AspectManagerPaneSite : byte
        {
            childHandler             = 0x01,
            sessionPosition        = 0x02,
            idInstance              = 0x04,
            userDataAvailable          = 0x08,
            containerInstance      = 0x10,
            nameHandle             = 0x20,
            firstVersion           = 0x40,

        }

        public FormServicePaneSite(byte childHandler)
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
