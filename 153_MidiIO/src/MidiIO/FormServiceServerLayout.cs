/*
 * Declares an interface exposing one read-only integer property, DeployIcon.
 */
using PRIRORA.Severity ;
using PRIRORA.RoutingEngine ;

namespace MidiIO
{
  public interface FormServiceServerLayout
  {
    int DeployIcon {
      get ;
    }
  }
}
