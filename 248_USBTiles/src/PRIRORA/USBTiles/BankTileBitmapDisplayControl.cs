/*
 * Shows a bank name centred on the tile bitmap. The constructor registers an extra assigner named
 * after the control with a ".Name" suffix on the tile. Text values arriving through that assigner
 * are stored and drawn centred in the Medium font, then sent. Any other value type is passed to
 * the base control's Display.
 */
using System.Drawing;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// TileBitmapDisplayControl for displaying bank names
    /// </summary>
    public class BankTileBitmapDisplayControl : TileBitmapDisplayControl
    {
        private string _displayValue;

        public BankTileBitmapDisplayControl(Tile tile, string name, AssignerRegularity regularity, int regular, int index,
            TileBitmapDisplay tileBitmapDisplay) : base(name, regularity, regular, index, tileBitmapDisplay)
        {
            // The name assigner uses NotSet regularity whatever regularity the control itself was
            // given, and only its DisplayChanged event drives the bank name drawing.
            var displayControlAssigner = new EventAssignerControl(name + ".Name", AssignerRegularity.NotSet, regular, index);
            displayControlAssigner.DisplayChanged += NameDisplayChanged;
            tile.AddControl(displayControlAssigner);
        }

        private void NameDisplayChanged(object sender, ValueEventArgs e)
        {
            var bankNameValueEventArgs = e as TextValueEventArgs;
            if (bankNameValueEventArgs == null)
            {
                base.Display(e);
                return;
            }

            // The last received text is kept in a field so DrawMessage draws from stored state
            // rather than from the event arguments.
            _displayValue = bankNameValueEventArgs.TxtValue;
            DrawMessage();
        }
        
        private void DrawMessage()
        {
            BitmapDisplay.Bitmap.DrawString(_displayValue,0,0,BitmapDisplay.BitmapWidth,BitmapDisplay.BitmapHeight,TileBitmapDisplayFonts.FontList.Medium, true, StringAlignment.Center, StringAlignment.Center, true, false, false);
            BitmapDisplay.Send();
        }
        
    }
}
