/*
 * An assigner function that turns incoming values into ValueReceived events of type T. Input
 * raises the event only for GenericValueEventArgs and ignores other argument types; the value is
 * cast to T through object.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib {
    internal class ValueReceiverFunction<T> : AssignerFunction {
        public event Action<T> ValueReceived;

        public ValueReceiverFunction(string name, int regular, AssignerRegularity regularity, int index)
                                                                                                                : base(name, regularity, regular, index, DisplayAs.FileName, null, InputValidity.Optional, OutputValidity.Optional, DisplayUnits.Standard, LedColourType.Green, true) {
        }

        protected internal override void Input(ValueEventArgs e) {
            if(e is GenericValueEventArgs o) {
                ValueReceived?.Invoke((T)(object)o.Value);
            }
        }
    }
}
