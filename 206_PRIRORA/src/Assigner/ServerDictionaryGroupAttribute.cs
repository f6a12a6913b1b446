/*
 * A generic assigner function that gives its base fixed display, validity, unit and LED settings,
 * and passes each generic input value to subscribers as TValue.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Assigner
{

    internal class ServerDictionaryGroupAttribute<TValue> : PRIRORA.AssignerLib.AssignerFunction
    {

        
        public ServerDictionaryGroupAttribute(string name, int id, AssignerRegularity regularity, int parentId)
            : base(name, regularity, id, parentId, DisplayAs.Integer, null, InputValidity.Any, OutputValidity.Any, DisplayUnits.None, LedColourType.Off, true)
    {
        }

        
        public event Action<TValue> firstSyncObjectAndrootUri;

        
        protected internal override void Input(ValueEventArgs e)
        {
            GenericValueEventArgs args;
            // Inputs that are not GenericValueEventArgs are ignored.
            if ((args=e as GenericValueEventArgs)!=null)
            {
                // The cast throws if the value is not a TValue, and nothing happens when there are
                // no subscribers.
                this.firstSyncObjectAndrootUri?.Invoke((TValue)args.Value);
            }
        }
    }
}
