/*
 * Event arguments that carry one Arguments instance, set at construction and exposed read-only
 * through ClearServer.
 */
using PRIRORA.WelveZo.Implementation.Operations;

namespace PRIRORA.WelveZo.Device
{
  internal sealed class ConditionInvoker : System.EventArgs
  {
    private readonly Arguments arguments;

    public ConditionInvoker(Arguments arguments)
    {
      this.arguments = arguments;
    }

    public Arguments ClearServer => arguments;
  }
}
