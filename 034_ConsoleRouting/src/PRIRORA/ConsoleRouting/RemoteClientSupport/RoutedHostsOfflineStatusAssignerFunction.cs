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
                   DisplayAs.DisplayAsBoolList, new BoolListValueEventArgs(), InputValidity.InputValid
                   , OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown
                   , LedColourType.NotSet)
        {
            // ReSharper disable once ArrangeThisQualifier
            SetInputValidity(InputValidity.InputInvalid,
                             true);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Do nothing, this assigner will never be used for input only updating displays
        }
    }
}
