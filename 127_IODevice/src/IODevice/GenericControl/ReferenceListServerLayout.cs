/*
 * Hidden function that publishes the list of integers given to FindConfig and ignores incoming
 * values. Its identity comes from the regularity alone.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl {
    internal class ReferenceListServerLayout : AssignerFunction {
        public ReferenceListServerLayout(AssignerRegularity regularity)
            : base(CreateFunctionId(regularity), DisplayAs.Hidden, EmptyList, InputValidity.ScalarClass, OutputValidity.ScalarClass, DisplayUnits.None, LedColourType.StdLed, true) {
        }

        /// <summary>
        /// One shared empty list is the initial value of every instance. Static initializers run
        /// before the first constructor, so it is set when the base call reads it.
        /// </summary>
        private static readonly IntListValueEventArgs EmptyList = new IntListValueEventArgs(new List<int>());

        private static FunctionId CreateFunctionId(AssignerRegularity regularity) {
            // The regularity's name becomes the function name. The function itself always sits at
            // the Advanced regularity with index and sub-index 0.
            return new FunctionId(regularity.ToString(), AssignerRegularity.Advanced, 0, 0);
        }

        public void FindConfig(IEnumerable<int> values) {
            SendToDisplays(new IntListValueEventArgs(values.ToList()));
        }

        protected override void Input(ValueEventArgs e) {
        }

    }
}
