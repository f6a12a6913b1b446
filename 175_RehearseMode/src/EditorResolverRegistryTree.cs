namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AssignerLib;

    /// <summary>
    /// Output function which outputs the list of valid recorder numbers.
    /// @since - 14 June 2016
    /// </summary>
    public sealed class EditorResolverRegistryTree : AssignerFunction
    {
        /// <summary>
        /// The list of valid recorder numbers
        /// </summary>
        private readonly List<int> recorderNumbers = new List<int>();

        /// <summary>
        /// Gets enumerator of valid recorder numbers.
        /// </summary>
        public IEnumerable<int> EditConditionAndTestStream
        {
            get
            {
                // A copy is taken under the lock, so callers can enumerate it safely while the
                // list is refilled.
                lock (this.recorderNumbers)
                {
                    return this.recorderNumbers.ToList();
                }
            }
        }

        /// <summary>
        /// The event that is fired when the list of valid recorder numbers has been refilled.
        /// </summary>
        public event EventHandler<IntListValueEventArgs> fontHandleAndcancelInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorResolverRegistryTree"/> class.
        /// </summary>
        internal EditorResolverRegistryTree(StoreFactoryRegistryTree numberingSource)
            : base("ValidRecorderNumbers", AssignerRegularity.Virtual, 0, 0, DisplayAs.PossibleValues, null, InputValidity.None, OutputValidity.Exact, DisplayUnits.None, LedColourType.GreenOnAmberOff, true)
        {
            numberingSource.userDataID += this.OnRecorderNumberingChanged;

            this.FillRecorderNumbers();
        }

        /// <summary>
        /// Event handler for a change in the recorder numbering within the Routing Engine.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event parameters.</param>
        private void OnRecorderNumberingChanged(object sender, IntValueEventArgs e)
        {
            this.FillRecorderNumbers();
        }

        /// <summary>
        /// Fill the list of valid recorder numbers and output it
        /// </summary>
        private void FillRecorderNumbers()
        {
            IntListValueEventArgs wanted;
            lock (this.recorderNumbers)
            {
                // The list is rebuilt from scratch on every numbering change, so numbers that
                // disappear are dropped.
                this.recorderNumbers.Clear();

                // Zero is always first in the list, ahead of the numbers from the numbering
                // source.
                this.recorderNumbers.Add(0);

                this.recorderNumbers.AddRange(EditorSetRegistryTree.DisconnectDialog);

                // Don't leak the underlying list to enumerators, so take a copy
                var valueCopy = this.recorderNumbers.ToList();
                // The event carries a copy so displays and subscribers never see the list change
                // after it is sent.
                wanted = new IntListValueEventArgs(valueCopy);
            }

            // Output and the event are raised outside the lock so handlers cannot deadlock by
            // reading the property.
            this.SendToDisplays(wanted);
            this.RaiseRecorderNumbersChanged(wanted);
        }

        /// <summary>
        /// Output the given event value to the rest of the PRIRORA.
        /// </summary>
        /// <param name="numbers">The value to output.</param>
        private void RaiseRecorderNumbersChanged(IntListValueEventArgs numbers)
        {
            // The handler is copied first so an unsubscribe between the null check and the call
            // cannot cause a null call.
            var useable = this.fontHandleAndcancelInitialized;

            if (useable != null)
            {
                useable(this, numbers);
            }
        }

        /// <summary>Input to this function is ignored; the recorder numbers are only output.</summary>
        /// <param name="e">The value being placed onto the input pin.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
