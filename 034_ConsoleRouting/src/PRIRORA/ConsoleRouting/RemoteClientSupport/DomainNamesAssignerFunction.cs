using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    /// <summary>
    /// Generates a list of host names as input to other domains
    /// </summary>
    public sealed class DomainNamesAssignerFunction : DisableableAssignerFunction {
        public DomainNamesAssignerFunction(FunctionId functionId)
            : base(functionId, DisplayAs.DisplayAsStringList, new StringListValueEventArgs(), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet) {
            // Input is marked invalid: the function only feeds displays, and the empty Input
            // override means input has no effect.
            SetInputValidity(InputValidity.InputInvalid, true);
        }

        public DomainNamesAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
        : this(new FunctionId(name, regularity, regular, index)) {
        }

        protected override void Input(ValueEventArgs e) {

        }
    }
}
