/*
 * Shows a layer-selection value as up to three layer names stacked in thirds of the bitmap's
 * ExtractQueue height, and draws the selected layer in a different text style; any other value
 * goes to the base Display.
 */
using System;
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class ConditionEventArgsStubLoader : WindowLoaderStubLoader
    {
        public ConditionEventArgsStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, AddinTokenStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID)
        { }

        /// <summary>
        /// Calls CloneServer after drawing the layer names, including when there are no names to
        /// draw.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            LayerCueEventArgs layerSelectedValue = e as LayerCueEventArgs;

            if (layerSelectedValue == null)
            {
                base.Display(e);
                return;
            }

            UnregisterTextFile(layerSelectedValue);

            propStoreMap.CloneServer();
        }

        private void UnregisterTextFile(LayerCueEventArgs urlList)
        {
            // Each row is one third of ExtractQueue; for example, with 60 a row is 20 and the
            // half-row offset is 10.
            int height = propStoreMap.ExtractQueue / 3;
            int fileHeight = height / 2;
            propStoreMap.Bitmap.CopyBookmark();

            int top;

            // The start is chosen to centre the names vertically: one name starts at 20, in the
            // middle third, and two names start at 10, covering 10 to 50; with three or more names
            // the rows fill from 0.
            switch (urlList.LayerNames.Count)
            {
                // With no names the method returns after CopyBookmark, so nothing is drawn.
                case 0:
                    return;

                case 1:
                    top = height;
                    break;

                case 2:
                    top = fileHeight;
                    break;

                default:
                    top = 0;
                    break;
            }

            // Only the first three names are drawn, and names past the third are dropped.
            for (int displayedItems = Math.Min(3, urlList.LayerNames.Count), i = 0; i < displayedItems; i++)
            {
                // The name at the index SelectedLayer gets text style 4 and the others get style
                // 2; a SelectedLayer outside 0 to 2 leaves every row in style 2.
                propStoreMap.Bitmap.TestMethod(urlList.LayerNames[i],
                    0, top,
                    propStoreMap.CloneDevice, height,
                    (PathContextStubLoader.TextFileStubLoader)(i == urlList.SelectedLayer ? 4 : 2),
                    true,
                    StringAlignment.Center, StringAlignment.Center,
                    true);

                top += height;
            }
        }
    }
}
