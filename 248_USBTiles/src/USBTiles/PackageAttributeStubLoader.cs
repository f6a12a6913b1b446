/*
 * Holds a boolean and sends it as command 21 on every assignment, even when it is unchanged.
 * Unlike the byte used by the other outputs, childUrl goes into this command as a ushort.
 * SearchConfig reassigns the stored value inside the lock, and the setter's re-entrant lock on the
 * same thread then resends it.
 */
using USBTiles;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles
{
    public class PackageAttributeStubLoader : TeltanexResolverStubLoader
    {
        private bool colorList;

        public PackageAttributeStubLoader(ComponentTableStubLoader component, int index) 
            : base(component, index) => colorList = false;

        public bool RegisterSymbol
        {
            get
            {
                return colorList;
            }
            set
            {
                lock (userDataID)
                {
                    colorList = value;
                    var command = PluginTokenStubLoader.ListMemory(21);
                    command.DetachBitmap((ushort)childUrl);
                    command.SelectActivity(colorList);
                    command.SearchComponent();
                    this.parentVersion.SavePage(FreeAddin(21), command);
                }
            }
        }

        public override void SearchConfig()
        {
            lock (userDataID)
            {
                RegisterSymbol = colorList;
            }
        }
    }
}
