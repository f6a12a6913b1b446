using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    /// <summary>
    /// <para>
    /// Represents an enumeration assigner function.
    /// </para>
    /// <para>
    /// This is a specialized function unit that will pass on any value received as an input through
    /// an event for handling by external code.
    /// </para>
    /// </summary>
    /// <typeparam name="TEnum">The type of underlying enumeration.</typeparam>
    internal class StoreStack<TEnum> : EnumAssignerFunction<TEnum> where TEnum : struct, Enum
    {
        public StoreStack(string sourceType, AssignerRegularity iconStart, int targetSetter, int parentUrl, TEnum blockID, string[] sourceFeedID) :
            base(sourceType, iconStart, targetSetter, parentUrl, blockID, null)
        {
            AddLegends(sourceFeedID);
        }

        /// <summary>
        /// Inputs of any other event type are ignored, so handlers only ever see values of this
        /// enumeration.
        /// </summary>
        protected override void Input(ValueEventArgs parameterSource)
        {
            if (parameterSource is EnumValueEventArgs<TEnum> args)
            {
                // With no subscriber the received value is dropped.
                sessionInstance?.Invoke(args.EnumValue);
            }
        }

        /// <summary>
        /// Raised with each enumeration value received as input.
        /// </summary>
        public event Action<TEnum> sessionInstance;
    }
}
