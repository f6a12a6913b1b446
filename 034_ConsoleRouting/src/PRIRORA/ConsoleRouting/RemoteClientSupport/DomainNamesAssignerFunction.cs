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
            : base(functionId, DisplayAs.MultilineTextView, new StringListValueEventArgs(), InputValidity.None, OutputValidity.None, DisplayUnits.None, LedColourType.LedOff) {
            // Input becomes valid only on green activation; the empty Input override means input
            // has no effect.
            SetInputValidity(InputValidity.ActivateOnGreen, true);
        }

        public DomainNamesAssignerFunction(string name, AssignerRegularity regularity, int regular, int index)
        : this(new FunctionId(name, regularity, regular, index)) {
        }

        protected override void Input(ValueEventArgs e) {

        }
    }
}
