/*
 * Works like IntActionAssignerFunction but is shown as a holdable modal 6-bit number LED button,
 * takes input from hardware only and needs validity for output. Each integer it receives is passed
 * to the delegate from the constructor.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class IntCommandAssignerFunction : IntAssignerFunction
    {
        private readonly Action<int> inputAction;

        public IntCommandAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
                                       string[] legends, Action<int> inputAction)
            : base(name, regularity, regular, index, DisplayAs.HoldableModal6BitNumberLedButton,
                    null, int.MinValue, int.MaxValue, InputValidity.HardwareOnly, OutputValidity.ValidityRequired)
        {
            AddLegends(legends);
            this.inputAction = inputAction;
        }

        protected override void IntInput(IntValueEventArgs e)
        {
            inputAction(e.IntValue);
        }
    }
}
