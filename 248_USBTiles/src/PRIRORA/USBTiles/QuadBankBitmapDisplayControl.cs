/*
 * Two tile bitmap controls each register event assigner controls with their tile and redraw their
 * bitmap when those assigners fire. QuadBankBitmapDisplayControl keeps four bank names and four
 * selected flags, fed by per-bank ".Name" and ".Selected" assigners. Every change repaints all
 * four horizontal bands, with a selected band drawn differently. QuadUserSoftkeyDisplayControl
 * draws a cross of dividers once, then writes each ".Label" value into one quadrant. It uses a
 * small handler object per slot to carry the slot number into the event callback. Each redraw ends
 * with Send to push the bitmap.
 */
using System;
using System.Drawing;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.USBTiles.TileBitmapDisplayFonts;

namespace PRIRORA.USBTiles
{
  public class QuadBankBitmapDisplayControl : TileBitmapDisplayControl
  {
    readonly string[]   names          = new string[4];
    /// <summary>
    /// Indexed by row 0 to 3; a row is selected when its LED value is anything but Off.
    /// </summary>
    readonly bool[]     activeStatuses = new bool[4];
    
    public QuadBankBitmapDisplayControl(Tile tile, string name, AssignerRegularity regularity, int regular, int index,
      TileBitmapDisplay tileBitmapDisplay) : base(name, regularity, regular, index, tileBitmapDisplay)
    {
      for (int i = 0; i < 4; i++)
      {
        // Bank assigners are numbered 1 to 4, so the handlers subtract 1 to reach the array slot:
        // assigner 3 updates names[2].
        int logicalControllerIndex = i + 1;

        EventAssignerControl eventAssignerControl = 
          new EventAssignerControl (name + ".Name", AssignerRegularity.PerBank, regular, logicalControllerIndex);
        eventAssignerControl.DisplayChanged += OnNameChanged;
        tile.AddControl (eventAssignerControl);

        eventAssignerControl = 
          new EventAssignerControl (name + ".Selected", AssignerRegularity.PerBank, regular, logicalControllerIndex);
        eventAssignerControl.DisplayChanged += OnSelectedChanged;
        tile.AddControl (eventAssignerControl);
      }
    }

    private void OnNameChanged(object sender, ValueEventArgs e)
    {
      TextValueEventArgs textValueEventArgs = e as TextValueEventArgs;
      EventAssignerControl eventAssigner = sender as EventAssignerControl;
      if (textValueEventArgs == null || eventAssigner == null)
        return;

      // The assigner's own Index identifies the bank, since both handlers are shared by all four
      // assigners.
      int index         = eventAssigner.Index - 1;
      names[index]           = textValueEventArgs.TxtValue;

      RedrawBanks();
    }

    private void OnSelectedChanged(object sender, ValueEventArgs e)
    {
      LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
      EventAssignerControl eventAssigner = sender as EventAssignerControl;
      if (ledValueEventArgs == null || eventAssigner == null)
        return;

      int index         = eventAssigner.Index - 1;
      // Any LedStatus other than Off counts as selected.
      bool status       = ledValueEventArgs.LedStatus != LedStatus.Off;
      activeStatuses[index]  = status;

      RedrawBanks();
    }

    private void RedrawBanks()
    {
      // Each row takes a quarter of the bitmap height, so row 2 starts at y = 2 * quarterHeight.
      int quarterHeight = BitmapDisplay.Bitmap.OneQuarterHeight;

      for (int row = 0; row < 4; row++)
      {
        bool selected = activeStatuses[row];
        string name           = names[row];
        // A selected row gets bold text on a black fill, and its selected flag is also passed to
        // DrawString.
        FontList fontType     = selected ? FontList.MediumBold : FontList.Medium;
        Brush fillBrush       = selected ? Brushes.Black : Brushes.White;

        // Draw the fill box
        BitmapDisplay.Bitmap.FillRectangle(fillBrush, 0, quarterHeight * row, BitmapDisplay.BitmapWidth, quarterHeight);

        // And the text
        BitmapDisplay.Bitmap.DrawString (name, 0, quarterHeight * row
          , BitmapDisplay.BitmapWidth, quarterHeight, fontType, true, StringAlignment.Center, StringAlignment.Center, true, selected);
      }

      // All four rows are repainted on any single name or selection change before the bitmap is
      // sent.
      BitmapDisplay.Send();
    }
  }

  #region QuadUserSoftkeyDisplayControl

  public class QuadUserSoftkeyDisplayControl : TileBitmapDisplayControl
  {
    public QuadUserSoftkeyDisplayControl(Tile tile, string name, AssignerRegularity regularity, int regular, int index,
      TileBitmapDisplay tileBitmapDisplay) : base(name, regularity, regular, index, tileBitmapDisplay)
    {
      // The dividers are drawn only here, and the label boxes below keep 2 pixels clear of them.
      DrawDividers();

      for (int i = 0; i < 4; i++)
      {
        // Each SlotHandler holds its own slot number, so the shared DisplayLabel knows which
        // quadrant an event belongs to.
        SlotHandler context = new SlotHandler();
        context.owner = this;
        // Unlike the bank control, these assigners use the 0-based slot directly as their index.
        EventAssignerControl eventAssignerControl = new EventAssignerControl (name + ".Label", regularity, regular, i);
        context.slot = i;
        eventAssignerControl.DisplayChanged +=
          context.OnDisplayChanged;
        tile.AddControl(eventAssignerControl);
      }
    }

    private void DrawDividers()
    {
      BitmapDisplay.Bitmap.DrawLine(Pens.Black, BitmapDisplay.Bitmap.HalfWidth, 0, BitmapDisplay.Bitmap.HalfWidth, BitmapDisplay.BitmapHeight);
      BitmapDisplay.Bitmap.DrawLine(Pens.Black, 0, BitmapDisplay.Bitmap.HalfHeight, BitmapDisplay.BitmapWidth, BitmapDisplay.Bitmap.HalfHeight);
    }

    private void DisplayLabel(object sender, ValueEventArgs e, int displaySlot)
    {
      TextValueEventArgs textValueEventArgs = e as TextValueEventArgs;
      if (textValueEventArgs == null)
        return;

      int x, y;
      StringAlignment stringAlignment;

      // Slots 0 and 2 form the left column with near alignment, and slots 1 and 3 form the right
      // column with far alignment. Slots 2 and 3 are the bottom row. Any other slot throws.
      switch (displaySlot)
      {
        case 0:
          x = 0;
          y = 0;
          stringAlignment = StringAlignment.Near;
          break;
        case 1:
          x = BitmapDisplay.Bitmap.HalfWidth + 2;
          y = 0;
          stringAlignment = StringAlignment.Far;
          break;
        case 2:
          x = 0;
          y = BitmapDisplay.Bitmap.HalfHeight + 2;
          stringAlignment = StringAlignment.Near;
          break;
        case 3:
          x = BitmapDisplay.Bitmap.HalfWidth + 2;
          y = BitmapDisplay.Bitmap.HalfHeight + 2;
          stringAlignment = StringAlignment.Far;
          break;
        default:
          throw new NotImplementedException();
        
      }
      // For example, with HalfWidth 64, slot 1 draws from x 66 with width 62, ending at 127 and
      // leaving the divider at 64 untouched.
      int w = BitmapDisplay.Bitmap.HalfWidth - 2;
      int h = BitmapDisplay.Bitmap.HalfHeight - 2;

      BitmapDisplay.Bitmap.DrawString (textValueEventArgs.TxtValue, x, y, w, h, FontList.Medium, true, stringAlignment,
        StringAlignment.Center, true, false);

      BitmapDisplay.Send();
    }

    private sealed class SlotHandler
    {
      public int slot;
      public QuadUserSoftkeyDisplayControl owner;

      internal void OnDisplayChanged(object sender, ValueEventArgs e)
      {
        // The sender and event args are passed through unchanged, together with the slot stored at
        // construction.
        this.owner.DisplayLabel(sender, e, this.slot);
      }
    }
  }
  #endregion QuadUserSoftkeyDisplayControl
}
