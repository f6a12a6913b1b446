/*
 * Fixes an assigner's display and validity settings for tile use, so callers choose only the
 * handle, regularity, store length and ID.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.NetworkTypes.LedColourType;
using static PRIRORA.NetworkTypes.DisplayUnits;

namespace USBTiles
{
   internal class ChannelOutlineAssignerFunction : AssignerFunction
   {
      public ChannelOutlineAssignerFunction(string mHandle,
         AssignerRegularity active,
         int mStoreLength,
         int mID) : base(mHandle, active, mStoreLength, mID, DisplayAs.Custom, null, InputValidity.Tile,
         OutputValidity.Tile, ScaledPercent,
         LightsOff, true)
      {
      }
   }
}
