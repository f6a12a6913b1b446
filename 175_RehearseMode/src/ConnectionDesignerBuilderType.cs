/*
 * Keeps displays supplied with the valid recorder numbers that no recorder in
 * StreamFactoryBuilderType.ListBookmark already uses. The constructor subscribes to both the
 * recorder-list event and the valid-numbers event. Each handler recomputes the whole list and
 * sends it out, so a change in either source refreshes the display. Values only flow outward;
 * incoming input is ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RehearseMode
{
    internal sealed class ConnectionDesignerBuilderType : AssignerFunction
    {
        private readonly ValidRecorderNumbersAssignerFunction validNumbers;
        /// <summary>
        /// The selector is static and built on first use, so every instance shares one delegate.
        /// </summary>
        private static Func<Recorder, int> recorderNumberSelector = null;

        /// <summary>
        /// Regularity Prirora with numbers 0, 0, shown as a list; the last flag and the null
        /// argument are passed as they stand.
        /// </summary>
        public ConnectionDesignerBuilderType(ValidRecorderNumbersAssignerFunction validNumbers)
            : base("AvailableRecorderNumbers", AssignerRegularity.Prirora, 0, 0, DisplayAs.None | DisplayAs.List, null, InputValidity.Required, OutputValidity.Required, DisplayUnits.Unitless, LedColourType.Green, true)
        {
            this.validNumbers = validNumbers;
            StreamFactoryBuilderType.previousNode += this.OnRecordersChanged;
            validNumbers.NumbersChanged += this.OnNumbersChanged;
            // Computing once at construction gives displays a list before either event fires.
            this.UpdateAvailableNumbers();
        }

        private void OnRecordersChanged(object sender, EventArgs e)
        {
            this.UpdateAvailableNumbers();
        }

        private void OnNumbersChanged(object sender, IntListValueEventArgs e)
        {
            this.UpdateAvailableNumbers();
        }

        private void UpdateAvailableNumbers()
        {
            var numbers = this.validNumbers.Numbers;
            var recorders = StreamFactoryBuilderType.ListBookmark;
            if (recorderNumberSelector == null)
            {
                recorderNumberSelector = (recorder) => recorder.RecorderNumber;
            }
            var usedNumbers = recorders.Select(recorderNumberSelector);
            // Except is a set difference that also drops duplicates. For example, valid numbers 1,
            // 2, 3, 3 with recorders using 2 give the list 1, 3.
            var available = numbers.Except(usedNumbers).ToList();
            SendToDisplays(new IntListValueEventArgs(available));
        }

        /// <summary>
        /// Left empty because the available list is derived from events, not from input.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
