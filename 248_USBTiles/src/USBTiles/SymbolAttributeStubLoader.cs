/*
 * Shows text on the display. A TextValueEventArgs is drawn centred over the whole bitmap and the
 * display is refreshed, while any other value goes to the base class's Display.
 */
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class SymbolAttributeStubLoader : WindowLoaderStubLoader
    {
        public SymbolAttributeStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, AddinTokenStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            var displayText = e as TextValueEventArgs;
            if (displayText == null)
            {
                base.Display(e);
            }
            else
            {
                FormAttributeStubLoader active = propStoreMap.Bitmap;
                // Drawing starts at 0,0 and uses the bitmap's own size fields, so the text is
                // centred over the full area.
                active.TestMethod(displayText.TxtValue, 0, 0, active.containerCollection, active.categoryEnabled, PathContextStubLoader.TextFileStubLoader.parentVersion, true, StringAlignment.Center, StringAlignment.Center, true);
                propStoreMap.CloneServer();
            }
        }
    }
}
