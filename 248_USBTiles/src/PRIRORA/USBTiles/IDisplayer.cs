/*
 * Contract for accepting prepare requests and value-display requests.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
   public interface IDisplayer
   {
      void RequestPrepare(PrepareEventArgs e);
      void RequestDisplayValue(ValueEventArgs e);
   }
}
