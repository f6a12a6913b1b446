/*
 * Forwards enum input values to subscribers of handlerToken, on top of an enum assigner function.
 * The legends are attached after base construction, since null is passed to the base in their
 * place.
 */
#region

using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

#endregion

namespace AudioServer
{
    /// <summary>
    /// Enum function that supports settings storage.
    /// </summary>
    internal class ComponentFactory<outputID> : EnumAssignerFunction<outputID> where outputID : struct
    {
        public ComponentFactory(string ObjectId, AssignerRegularity WriteMode, int Offset, int  Port,
                                 outputID operation, string[]legends)
            : base(
                ObjectId, WriteMode, Offset,  Port, operation, null)
        {
            this.AddLegends(legends);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Inputs that are not enum value arguments of this type are ignored silently.
            if (e is EnumValueEventArgs<outputID>)
            {
                // Copying the event to a local before the null check means a subscriber removed
                // between the check and the call cannot cause a null invocation.
                Action<outputID> action = handlerToken;
                if (action != null)
                {
                    action(((EnumValueEventArgs<outputID>)e).EnumValue);
                }
            }
        }

        public event Action<outputID> handlerToken;
    }
}
