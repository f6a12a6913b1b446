using System;
using System.Drawing;
using PRIRORA.USBTiles;

namespace USBTiles.Live.TileIO.Displays
{
	public class LiveLcdBitmapDisplay : TileBitmapDisplay
	{
		// Dimensions of LCD screen on Live Edition tiles in pixels
		private const int BmpWidth = 48;
		private const int BmpHeight = 32;
		// The maximum allowable length (in characters) for a caption (i.e. 'bank name') displayed on the tile
		private const int CaptionLength = 255;

		// Use this pen to draw a box around the bank edit cursor position
		private readonly Pen _filterPosition = new Pen(Brushes.Black, 3);
		public LiveLcdBitmapDisplay(Tile tile, int num) : base(tile, num, BmpWidth, BmpHeight) { }

		/// <summary>
		/// Clamps the stepped value to the range 0 to CaptionLength (255), so any delta, however
		/// large, stays within range.
		/// </summary>
		public static int UpdateContrastOffset(int contrast, int delta)
		{
			contrast += delta;
			contrast = Math.Min(contrast, CaptionLength);
			contrast = Math.Max(contrast, 0);
			return contrast;
		}

		public void ShowContrastOnDisplay(int contrast, bool currentlySelected)
		{
			TileBitmap tileBitmap = new TileBitmap(BmpWidth, BmpHeight);
			// Integer division truncates, so 128 shows as "50%" (12800/255 = 50.2) and only 255
			// shows "100%".
			var displayText = $"{contrast*100/CaptionLength}%";
			tileBitmap.ClearScreen();
			tileBitmap.DrawString(displayText, font: TileBitmapDisplayFonts.FontList.Large);
			if (currentlySelected)
			{
				// The 3-pixel pen is centred on the path, so insetting by 1 keeps the frame inside
				// the screen.
				tileBitmap.DrawRectangle(_filterPosition, 1, 1, BitmapWidth - 3, BitmapHeight - 3);
			}
			Send(tileBitmap);
		}
	}
}
