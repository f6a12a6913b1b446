/*
 * Publishes, as an assigner function, the list of recorder numbers still free: the valid numbers
 * minus those already used by recorders. The list is recomputed and sent to displays at
 * construction and whenever the recorder set or the valid numbers change, and input is ignored.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.RehearseMode;
    using PRIRORA.NetworkTypes;
    using PRIRORA.AssignerLib;

    internal sealed class PageTreeSymbolSite : AssignerFunction
    {
        private readonly RemoteClientSupport.ValidRecorderNumbersAssignerFunction validRecorderNumbers;

        public PageTreeSymbolSite(RemoteClientSupport.ValidRecorderNumbersAssignerFunction validRecorderNumbers)
            : base(
            @"AvailableRecorderNumbers",
            AssignerRegularity.AvailableRecorderNumbers,
            0,
            0,
            DisplayAs.IntegerList,
            null,
            InputValidity.AvailableRecorderNumbers,
            OutputValidity.AvailableRecorderNumbers,
            DisplayUnits.NoUnits,
            LedColourType.GreyYellowLt,
            true)
        {
            this.validRecorderNumbers = validRecorderNumbers;
            ProjectTypeSymbolSite.valuesPosition += this.OnRecordersChanged;
            validRecorderNumbers.NumbersChanged += this.OnNumbersChanged;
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
            IEnumerable<int> existingNumbers = this.validRecorderNumbers.Numbers;
            IEnumerable<int> recorderNumbers = ProjectTypeSymbolSite.ConnectNode.Select(recorder => recorder.RecorderNumber);
            // Except also drops duplicates. Example: valid numbers 1, 2, 3, 4 with recorders using
            // 2 and 0 give 1, 3, 4.
            List<int> availableNumbers = existingNumbers.Except(recorderNumbers).ToList();
            this.SendToDisplays(new IntListValueEventArgs(availableNumbers));
        }

        /// <summary>
        /// Empty, so values sent to this function have no effect, and the list is only ever
        /// derived.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
