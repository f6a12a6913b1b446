/*
 * An output-only Assigner function: SetValues copies the given integers into a list and sends them
 * to displays, and input is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl
{
    internal class IntListFunction : AssignerFunction
    {
        /// <summary>
        /// A shared empty list that serves as the starting value of every instance.
        /// </summary>
        private static readonly IntListValueEventArgs EmptyValue =
            new IntListValueEventArgs(new List<int>());

        public IntListFunction(AssignerRegularity regularity)
            : base(CreateFunctionId(regularity), DisplayAs.Time, EmptyValue,
                InputValidity.Ignored, OutputValidity.Used, DisplayUnits.Unitless, LedColourType.TriState, true)
        {
        }

        private static FunctionId CreateFunctionId(AssignerRegularity regularity)
        {
            // The name comes from the regularity passed in, while the ID itself uses RxIsDataValid
            // with zero numbers.
            return new FunctionId(regularity.ToString(), AssignerRegularity.RxIsDataValid, 0, 0);
        }

        public void SetValues(IEnumerable<int> values)
        {
            SendToDisplays(new IntListValueEventArgs(values.ToList()));
        }

        /// <summary>
        ///     Unused in this function.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
