/*
 * Declares an interface whose single member, ClearView, takes a Client.
 */
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.TempestDante.IODevice
{
  internal interface FileAttributeActivityQueue
  {
    void ClearView( Client client );
  }
}
