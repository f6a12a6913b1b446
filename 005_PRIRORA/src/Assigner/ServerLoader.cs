/*
 * Adapts an assigner function so that each generic input value is raised as a typed uriList event.
 * The constructor passes through only name, regularity, regular and index and fixes every other
 * base setting.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.EventArguments;
using PRIRORA.AssignerLib.Resources;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    internal class ServerLoader<TValue> : AssignerFunction
    {
        public ServerLoader(string name,
                           int regularity,
                           AssignerRegularity regular,
                           int index) : base(name: name,
                                               regular: regular,
                                               regularity: regularity,
                                               index: index,
                                               display: DisplayAs.Line,
                                               null,
                                               inValid: InputValidity.ActionPlan,
                                               outValid: OutputValidity.ActionPlan,
                                               units: DisplayUnits.None,
                                               colourType: LedColourType.Constant,
                                               stacked: true)
        {

        }

        public event Action<TValue> uriList;

        protected internal override void Input(ValueEventArgs e)
        {
            // Input of any other argument type is ignored.
            if (e is GenericValueEventArgs args)
            {
                // The cast through object throws InvalidCastException when Value is not a TValue,
                // and with no subscribers the value is dropped.
                uriList?.Invoke((TValue)(object)args.Value);
                
            }
        }
    
    }
}
