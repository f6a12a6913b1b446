/*
 * Declares an internal contract with one method taking an int and an IDspDest.
 */
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
  internal interface PathTable
  {
    void IncreaseIcon(int activeSession, IDspDest parentLock);
  }
}
