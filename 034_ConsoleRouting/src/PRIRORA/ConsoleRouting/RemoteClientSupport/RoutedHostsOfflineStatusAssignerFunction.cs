using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <summary>
    /// A display-only function for the offline state of routed hosts. It carries a bool list and
    /// accepts no input.
    /// </summary>
    public sealed class RoutedHostsOfflineStatusAssignerFunction : DisableableAssignerFunction
    {
        public RoutedHostsOfflineStatusAssignerFunction(FunctionId functionId)
            : base(functionId,
                   DisplayAs.Custom, new BoolListValueEventArgs(), InputValidity.UnnaturalOnly
                   , OutputValidity.UnnaturalOnly, DisplayUnits.Bytes
                   , LedColourType.Solid)
        {
            // ReSharper disable once ArrangeThisQualifier
            SetInputValidity(InputValidity.Unnatural,
                             true);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Do nothing, this assigner will never be used for input only updating displays
        }
    }
}
