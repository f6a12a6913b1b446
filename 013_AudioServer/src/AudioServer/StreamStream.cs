using System;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;

namespace AudioServer
{
    /// <summary> Encapsulates enumerated types for generic assignable functions. </summary>
    /// <typeparam name="T"> The enumerated type. </typeparam>
    class StreamStream<T> : EnumAssignerFunction<T> where T : struct
    {
        /// <summary>
        /// Occurs when an enumerated value is received
        /// </summary>
        public event Action<T> currentMessage;

        /// <summary>
        /// Create an assigner class for an enumerated type
        /// </summary>
        /// <param name="name">The name of the assigner</param>
        /// <param name="regularity">The regularity of the assigner</param>
        /// <param name="index">The assigner index</param>
        /// <param name="subIndex">The assigner sub-index</param>
        /// <param name="defaultValue">The default value</param>
        /// <param name="legends">The legends of the enumerated values</param>
        public StreamStream(string name, AssignerRegularity regularity, int index, int subIndex, T defaultValue, string[] legends)
            : base(name, regularity, index, subIndex, defaultValue, null)
        {
            // The legends are added after the base constructor, which was given null for them.
            AddLegends(legends);
        }

        /// <summary>
        /// Translates the received Enum ID into an action for the routing method that
        /// defined the <see cref="currentMessage"/> event.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Inputs that are not of the EnumValueEventArgs<T> type for this T are ignored without
            // raising the event.
            var id = e as EnumValueEventArgs<T>;
            if (id != null)
                currentMessage?.Invoke(id.EnumValue);
        }
    }
}
