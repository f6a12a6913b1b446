/*
 * Enum assigner function that adds the given legends and passes each enum input value to
 * subscribers of the ValueInput event.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class XmlFileDictionary<T> : EnumAssignerFunction<T> where T : struct
    {
        public XmlFileDictionary(string name, AssignerRegularity regularity, int track, int device,
            T initialValue,
            string[] legends)
            : base(name, regularity, track, device, initialValue, null)
        {
            AddLegends(legends);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Input that is not EnumValueEventArgs<T> is ignored, and so is any input when nothing
            // is subscribed.
            var evt = e as EnumValueEventArgs<T>;
            if (evt != null)
            {
                // Copying the delegate first keeps the null check and the call on the same
                // subscriber list.
                var handler = ValueInput;
                if (handler != null) handler(evt.EnumValue);
            }
        }

        public event Action<T> ValueInput;
    }
}
