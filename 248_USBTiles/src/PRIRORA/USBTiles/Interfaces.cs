/*
 * Declares two tile contracts: one switches a fader backstop PFL on or off and sets its notch
 * position, the other displays legends and values.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
   public interface IControlsFaderBackstopPfl
   {
      void SetFaderBackstopPflEnable(bool enable);

      void SetFaderBackstopPflNotchPosition(int position);
   }

   public interface IDisplaysLegend
   {
      void DisplayLegend(PrepareEventArgs args);
      /// <summary>
      /// Each value arrives with the last prepare args and a recent-movement flag.
      /// </summary>
      void DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved);
   }
}
