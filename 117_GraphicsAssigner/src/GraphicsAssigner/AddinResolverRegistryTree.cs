namespace GraphicsAssigner
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Extension of <see cref="AssignerFunction"/> that passes generic values along.
    /// </summary>
    /// <typeparam name="Tvalue">Value type that this interface expects.</typeparam>
    internal class AddinResolverRegistryTree<Tvalue> : AssignerFunction
    {
        /// <summary>Called when a value is sent to the assigner function.</summary>
        private Action<Tvalue> onValueChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddinResolverRegistryTree{Tvalue}"/> class.
        /// </summary>
        /// <param name="name">Assigner function name.</param>
        /// <param name="initialValue">Initial default value.</param>
        /// <param name="parity">Assigner function parity.</param>
        /// <param name="networkId">Network id.</param>
        public AddinResolverRegistryTree(string name, int initialValue, AssignerRegularity parity, int networkId)
            : base(name, parity, initialValue, networkId, DisplayAs.Default, null, InputValidity.Zero, OutputValidity.Zero, DisplayUnits.Decibels, LedColourType.Yellow, true)
        {
        }

        /// <summary>
        /// Event called when <see cref="AddinResolverRegistryTree{Tvalue}"/> receives a new value.
        /// </summary>
        public event Action<Tvalue> ValueReceived
        {
            // Lock-free subscribe: read the current delegate, build a combined one, and publish it
            // only if no other thread replaced the field in between; otherwise retry with the
            // newer value.
            add
            {
                Action<Tvalue> onValueChangedOld;
                do
                {
                    onValueChangedOld = this.onValueChanged;
                    Action<Tvalue> onValueChangedNew = (Action<Tvalue>)Delegate.Combine(onValueChangedOld, value);
                    // CompareExchange returns the value it found; equality with the snapshot means
                    // this thread's combined delegate was stored.
                    if (System.Threading.Interlocked.CompareExchange(ref this.onValueChanged, onValueChangedNew, onValueChangedOld) == onValueChangedOld)
                    {
                        break;
                    }
                }
                while (true);
            }

            // Same retry loop for removal, so a concurrent add or remove is never lost.
            remove
            {
                Action<Tvalue> onValueChangedOld;
                do
                {
                    onValueChangedOld = this.onValueChanged;
                    Action<Tvalue> onValueChangedNew = (Action<Tvalue>)Delegate.Remove(onValueChangedOld, value);
                    if (System.Threading.Interlocked.CompareExchange(ref this.onValueChanged, onValueChangedNew, onValueChangedOld) == onValueChangedOld)
                    {
                        break;
                    }
                }
                while (true);
            }
        }

        /// <summary>
        /// Receives input values.
        /// </summary>
        /// <param name="e"><see cref="ValueEventArgs"/> that contains the event data.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Values of any other argument type are dropped silently.
            GenericValueEventArgs newValue = e as GenericValueEventArgs;
            // The field is read once into a local, so a handler removed after this check
            // cannot make the call below throw.
            Action<Tvalue> handler = this.onValueChanged;
            if (newValue != null && handler != null)
            {
                // The cast throws InvalidCastException if the sender's value is not a Tvalue.
                handler((Tvalue)newValue.Value);
            }
        }
    }
}
