/*
 * An assigner function without input that shows a list of integers as a row table. Callers push
 * the list through SendValues. Its FunctionId is named after the regularity's string form but is
 * filed under AssignerRegularity.Other with both numbers 0.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl
{
    internal class IntListAssignerFunction : AssignerFunction
    {
        public IntListAssignerFunction(AssignerRegularity regularity)
            : base(
                CreateFunctionId(regularity), 
                DisplayAs.RowTable, 
                emptyValue, 
                InputValidity.NoInput, 
                OutputValidity.ZeroOrMore, 
                DisplayUnits.System, 
                LedColourType.Empty, 
                true
            )
        {
        }

        /// <summary>
        /// Static field initialisers run before any instance is created, so this is already set
        /// when the base constructor receives it. One instance is shared by every function.
        /// </summary>
        private static readonly IntListValueEventArgs emptyValue = new IntListValueEventArgs(new List<int>());

        private static FunctionId CreateFunctionId(AssignerRegularity regularity)
        {
            return new FunctionId(regularity.ToString(), AssignerRegularity.Other, 0, 0);
        }

        public void SendValues(IEnumerable<int> values)
        {
            // ToList enumerates the sequence once and sends a copy, so later changes to a lazy
            // source do not alter what was sent. A null sequence throws ArgumentNullException.
            SendToDisplays(new IntListValueEventArgs(values.ToList()));
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
