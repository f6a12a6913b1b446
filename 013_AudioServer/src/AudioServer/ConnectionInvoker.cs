/*
 * Declares an internal contract with a parameterless logHeader event and a read-only int.
 */
using PRIRORA.AssignerLib;

namespace AudioServer
{
  internal interface ConnectionInvoker
  {
    event System.Action logHeader;
    int ExitOptions { get; }
  }
}
