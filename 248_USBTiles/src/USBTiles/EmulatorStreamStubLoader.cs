/*
 * Holds an integer value and sends it as command 30 each time it is assigned, even when it is
 * unchanged. The command carries childUrl as a byte and the value as a ushort. Its message text
 * comes from formatting FreeAddin(30) with cancelInitialized.
 */
using USBTiles;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles
{
    public class EmulatorStreamStubLoader : TeltanexResolverStubLoader
    {
        private int userData;

        public EmulatorStreamStubLoader(ComponentTableStubLoader component, int index)
            : base(component, index) => userData = 0;

        public int DetachAction
        {
            get => userData;
            set
            {
                lock (userDataID)
                {
                    userData = value;
                    var command = PluginTokenStubLoader.ListMemory(30);
                    command.OrderLine((byte)childUrl);
                    // The cast keeps only the low 16 bits: 70000 is sent as 4464.
                    command.DetachBitmap((ushort)userData);
                    command.SearchComponent();
                    var message = string.Format(FreeAddin(30), cancelInitialized);
                    this.parentVersion.SavePage(message, command);
                }
            }
        }

        public override void SearchConfig()
        {
            lock (userDataID)
            {
                // Reassigns the stored value to resend it. This works inside the lock because C#
                // locks are re-entrant on the same thread.
                DetachAction = userData;
            }
        }
    }
}
