using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// An assigner function that only shows values on its displays: its input is invalid and
    /// ignored.
    /// </summary>
    public abstract class OutputOnlyAssignerFunction : AssignerFunction
    {
        protected OutputOnlyAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, DisplayAs displayAs, ValueEventArgs initialValue)
            : base(name, regularity, regular, index, displayAs, initialValue, InputValidity.InputInvalid)
        {
        }

        protected OutputOnlyAssignerFunction(FunctionId functionId, DisplayAs displayAs, ValueEventArgs initialValue)
            : base(functionId, displayAs, initialValue, InputValidity.InputInvalid)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
