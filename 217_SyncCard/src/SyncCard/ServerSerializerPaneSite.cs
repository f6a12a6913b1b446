/*
 * Wraps one read-only byte and tests it against enum values in two ways: the low three bits are
 * read together as a single code, and each higher bit is read as an independent flag.
 */
namespace SyncCard
{
    public class ServerSerializerPaneSite
    {
        public enum PaneEditorPaneSite : byte
        {
            /// <summary>
            /// childHandler (0x00) is a code rather than a flag, and it matches a stored byte whose
            /// low three bits are all zero.
            /// </summary>
            childHandler             = 0x00,
            sessionPosition          = 0x01,
            idInstance               = 0x02,
            userDataAvailable        = 0x04,
            containerInstance        = 0x05,
            nameHandle            = 0x07,
            firstVersion          = 0x08,
            nameLength       = 0x10,
            namesList          = 0x20,
            firstOptions        = 0x40,
            activeCancel        = 0x80,
        }

        private readonly byte childHandler;
        public ServerSerializerPaneSite(byte childHandler)
        {
            this.childHandler = childHandler;
        }
        public byte RebuildNode
        {
            get { return childHandler; }
        }



        public bool DetachMenu(PaneEditorPaneSite childHandler)
        {
            // For a value up to 0x07, the stored byte's low three bits must equal it exactly, so a
            // stored 0x15 matches containerInstance (0x05) but not userDataAvailable (0x04). Above
            // 0x07 any shared bit counts, so 0x15 also matches nameLength (0x10).
            return (byte)childHandler <= 0x07 ?
                (this.childHandler & 0x07) == (byte)childHandler : (this.childHandler & (byte)childHandler) != 0x00;
        }
    }
}
