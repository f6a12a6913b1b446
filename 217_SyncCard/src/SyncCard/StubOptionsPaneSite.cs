namespace SyncCard
{

    public class StubOptionsPaneSite
    {
        /// <summary>
        /// 0x02 and 0x04 are flag bits, while 0x00 and 0x10 to 0x50 are codes held in the high
        /// nibble.
        /// </summary>
        public enum ControlLayoutPaneSite : byte
        {
            childHandler           = 0x02,
            sessionPosition          = 0x04,
            idInstance               = 0x00,
            userDataAvailable        = 0x10,
            containerInstance        = 0x20,
            nameHandle            = 0x30,
            firstVersion         = 0x40,
            nameLength          = 0x50,
        }

        private readonly byte childHandler;
        public StubOptionsPaneSite(byte childHandler)
        {
            this.childHandler = childHandler;
        }
        public byte RebuildNode
        {
            get { return childHandler; }
        }


        public bool DetachMenu(ControlLayoutPaneSite childHandler)
        {
            // For example, a stored 0x32 matches childHandler through its bit and matches
            // nameHandle (0x30) through the high nibble. idInstance (0x00) is also compared
            // through the high nibble.
            return (byte)childHandler != 0x00 && (byte)childHandler <= 0x04 ?
             (this.childHandler & (byte)childHandler) != 0x00 : (this.childHandler & 0xF0) == (byte)childHandler;
        }
    }
}
