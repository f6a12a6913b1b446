using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// This is a stateless enum assigner. It forwards typed presses through parentColor and keeps
	/// no value of its own.
	/// </summary>
	internal class TeltanexDictionary<T> : EnumAssignerFunction<T> where T : struct
	{
	    public TeltanexDictionary(string name, AssignerRegularity regularity, int channel, int index, T initialValue, string[] legends)
			: base(name, regularity, channel, index, initialValue, null)
		{
			AddLegends(legends);
		}

		/// <summary>
		/// Assigner has had a button or switch press event.
		/// </summary>
		/// <param name="e">Incoming event details</param>
		protected override void Input(ValueEventArgs e)
		{
            // Inputs that are not EnumValueEventArgs of T are dropped without any message.
            var incomingEventAsEnumValue = e as EnumValueEventArgs<T>;
            if (incomingEventAsEnumValue != null)
            {
                // The handler is copied so that a concurrent unsubscribe cannot null it between
                // the check and the call.
                var handler = parentColor;
                if (handler != null)
                    handler(incomingEventAsEnumValue.EnumValue);
            }
		}

        /// <summary>
        /// Occurs when a new value is input
        /// </summary>
        public event Action<T> parentColor;
	}
}
