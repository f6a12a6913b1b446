using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <summary>
    /// Generates a list of names as input to other domains
    /// </summary>
    public sealed class IoPhysicalDeviceNameAssignerFunction : DisableableAssignerFunction {
        public IoPhysicalDeviceNameAssignerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.DisplayAsStringList, new DomainNamesValueEventArgs(), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet) {
            // Input is marked invalid: the function only feeds displays, and the empty Input
            // override means input has no effect.
            SetInputValidity(InputValidity.InputInvalid, true);
        }

        public IoPhysicalDeviceNameAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
        : this(new FunctionId(name, regularity, regular, index)) {
        }

        protected override void Input(ValueEventArgs e) {

        }
    }
}
