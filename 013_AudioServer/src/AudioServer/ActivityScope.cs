/*
 * Declares an internal contract with one method, PrintDevice, taking an LedColourType value.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;

namespace AudioServer
{
  internal interface ActivityScope
  {
    void PrintDevice(LedColourType activeSession);
  }
}
