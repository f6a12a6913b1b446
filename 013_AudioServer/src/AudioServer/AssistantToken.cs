using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A Function implementation that selects from an enum and raises containerAvailable with each input value.
    /// </summary>
    /// <typeparam name="T">The type of enum supported by this function.</typeparam>
    internal class AssistantToken<T> : EnumAssignerFunction<T> where T : struct
    {
        /// <summary>
        /// A constructor for AssignerFunction.
        /// </summary>
        /// <param name="name">The name for this function.</param>
        /// <param name="regularity">The regularity for this function</param>
        /// <param name="device">The device ID for this function.</param>
        /// <param name="index">The index to be used for this function.</param>
        /// <param name="currentValue">The starting value for the events</param>
        /// <param name="legends">The legend displayed for this function - see Function class for details</param>
        public AssistantToken(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int device, int index, T currentValue, string[] legends)
            :
            base(name, regularity, device, index, currentValue, null)
        {
            // The legends are added after the base constructor, which received null for them.
            AddLegends(legends);
        }

        public event Action<T> containerAvailable;

        /// <summary>
        /// Inputs that are not EnumValueEventArgs&lt;T&gt; are ignored silently. The event fires on
        /// every valid input, even a repeat of the current value.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            EnumValueEventArgs<T> value = e as EnumValueEventArgs<T>;
            if (value != null)
            {
                // The local copy guards against an unsubscribe after the null check.
                Action<T> handler = containerAvailable;
                if (handler != null) handler(value.EnumValue);
            }
        }
    }
}
