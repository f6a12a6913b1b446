/*
 * An integer assigner function that accepts the whole int range and passes each input value
 * straight to the delegate it was given at construction.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class IntActionAssignerFunction : IntAssignerFunction
    {
        private readonly Action<int> inputAction;

        public IntActionAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
                                       string[] legends, Action<int> inputAction)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsInt,
                    null, int.MinValue, int.MaxValue, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            AddLegends(legends);
            this.inputAction = inputAction;
        }
        /// <summary>
        /// Because the range is int.MinValue to int.MaxValue, the base applies no useful clamp, and
        /// the delegate must handle any value it receives.
        /// </summary>
        protected override void IntInput(IntValueEventArgs e)
        {
            inputAction(e.IntValue);
        }
    }
}
