/*
 * Holds a ushort value and sends it as command 22, with childUrl as a byte. The setter sends only
 * when the value changes, while SearchConfig sends unconditionally. Both call SendValue while
 * holding the userDataID lock.
 */
using USBTiles;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles
{
    public class MenuHelperStubLoader : TeltanexResolverStubLoader
    {
        private ushort nextFont;

        public MenuHelperStubLoader(ComponentTableStubLoader component, int index) 
            : base(component, index) => nextFont = 0;

        public ushort UpdateStream
        {
            get
            {
                return nextFont;
            }
            set
            {
                lock (userDataID)
                {
                    if (value != nextFont)
                    {
                        nextFont = value;
                        SendValue();
                    }
                }
            }
        }

        public override void SearchConfig()
        {
            lock (userDataID)
            {
                SendValue();
            }
        }

        /// <summary>
        /// Reads nextFont directly, so callers must hold the lock and have already stored the new
        /// value.
        /// </summary>
        private void SendValue()
        {
            var command = PluginTokenStubLoader.ListMemory(22);
            command.OrderLine((byte)childUrl);
            command.DetachBitmap(nextFont);
            command.SearchComponent();
            this.parentVersion.SavePage(FreeAddin(22), command);
        }
    }
}
