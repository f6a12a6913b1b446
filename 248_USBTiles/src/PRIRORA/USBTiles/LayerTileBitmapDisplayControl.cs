/*
 * Shows up to three layer names stacked in equal bands on the tile bitmap, with the selected layer
 * in bold. Display routes layer cue data to DisplayLayers and hands any other value to the base
 * control, then sends the bitmap. DisplayLayers chooses a top margin so that one or two names are
 * centred vertically.
 */
using System;
using System.Drawing;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// TileBitmapDisplayControl for Layer Titles.
    /// </summary>
    public class LayerTileBitmapDisplayControl : TileBitmapDisplayControl
    {
        /// <summary>
        /// Regular assigner is current (selected) layer. Irregular is hardcoded layer to refer to - e.g. layer 1, or 2.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="index"></param>
        /// <param name="tileBitmapDisplay"></param>
        public LayerTileBitmapDisplayControl(string name, AssignerRegularity regularity, int regular,
            int index, TileBitmapDisplay tileBitmapDisplay)
            : base(name, regularity, regular, index, tileBitmapDisplay)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            var layerCueEventArgs = e as LayerCueEventArgs;
            if (layerCueEventArgs == null)
            {
                base.Display(e);
                return;
            }

            DisplayLayers(layerCueEventArgs);
            // Send also runs when the layer list is empty, so an empty list pushes a cleared
            // screen.
            BitmapDisplay.Send();
        }

        private void DisplayLayers(LayerCueEventArgs layerList)
        {
            // Each name gets a third of the bitmap height. lineHeight is half a band and is used
            // only as the offset for two names.
            var height = BitmapDisplay.BitmapHeight/3;

            var lineHeight = height/2;

            BitmapDisplay.Bitmap.ClearScreen();

            int topMargin;
            // With a band of 20 pixels, one name sits in the middle band (20 to 40), two names
            // start at 10 and cover 10 to 50, and three or more start at 0. Zero names leave the
            // screen cleared and draw nothing.
            switch (layerList.LayerNames.Count)
            {
                case 0:
                    return;
                case 1:
                    topMargin = height;
                    break;
                case 2:
                    topMargin = lineHeight;
                    break;
                default:
                    topMargin = 0;
                    break;
            }

            // Names beyond the third are not drawn. SelectedLayer is compared with the loop index,
            // so a selected layer outside the first three leaves every drawn name in the small
            // font.
            var displayLayers = Math.Min(3, layerList.LayerNames.Count);
            for (int i = 0; i < displayLayers; i++)
            {
                BitmapDisplay.Bitmap.DrawString(layerList.LayerNames[i],0,topMargin,BitmapDisplay.BitmapWidth, height, ((i == layerList.SelectedLayer) ? TileBitmapDisplayFonts.FontList.MediumBold: TileBitmapDisplayFonts.FontList.Small), true, StringAlignment.Center, StringAlignment.Center, true, false, false);
                topMargin += height;
            }
            
        }
    }
}
