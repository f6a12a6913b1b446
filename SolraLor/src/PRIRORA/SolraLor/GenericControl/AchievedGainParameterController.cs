using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Shows the gain (dB) an input has achieved, as its device reports it; nobody sets it.
    /// </summary>
    public class AchievedGainParameterController : ParameterController<double>
    {
        public AchievedGainParameterController(FunctionId functionId)
            : base(new AchievedGainFunction(functionId))
        {
        }

        private sealed class AchievedGainFunction : ParameterControlRealGenericFunction<double>
        {
            private static readonly string[] s_legends = { "AGn ", "Achieved Gain" };

            /// <summary>
            /// The range is the -100..+100 dB that the device's gain offset holds.
            /// </summary>
            public AchievedGainFunction(FunctionId functionId)
                : base(0, -100, 100)
            {
                // No storage and no grouping: the achieved gain comes from the device.
                SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.DisplayAsReal, s_legends, this),
                    new NoGenericStorage(this),
                    new NoGenericGrouping(this));
            }

            /// <summary>
            /// The value shown is the parameter's; it is never requested on the parameter.
            /// </summary>
            protected override void UpdateHardware()
            {
            }
        }
    }
}
