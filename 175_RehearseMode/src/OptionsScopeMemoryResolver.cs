/*
 * Assigner function that publishes, as an integer list, the valid recorder numbers no current
 * recorder is using. It recomputes the list when the recorder list or the valid numbers change,
 * and once at construction so displays start with a value. Input is denied and ignored.
 */
namespace RehearseMode {
    using System;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    internal sealed class OptionsScopeMemoryResolver : AssignerFunction {
        private readonly PRIRORA.RehearseMode.RemoteClientSupport.ValidRecorderNumbersAssignerFunction validNumbers;

        public OptionsScopeMemoryResolver(PRIRORA.RehearseMode.RemoteClientSupport.ValidRecorderNumbersAssignerFunction numbersFunction)
            : base(
                "AvailableRecorderNumbers",
                AssignerRegularity.r5,
                0,
                0,
                DisplayAs.IntegerList,
                null,
                InputValidity.Denied,
                OutputValidity.Allowed,
                DisplayUnits.None,
                LedColourType.None,
                true)
        {
            this.validNumbers = numbersFunction;
            XmlFileResolverMemoryResolver.childSession += OnRecordersChanged;
            numbersFunction.NumbersChanged += OnNumbersChanged;
            // Pushes an initial list once both handlers are attached.
            GetAvailableRecorderNumbers();
        }

        private void OnRecordersChanged(object sender, EventArgs args) {
            GetAvailableRecorderNumbers();
        }

        private void OnNumbersChanged(object sender, IntListValueEventArgs args) {
            GetAvailableRecorderNumbers();
        }

        /// <summary>
        /// Except is a set difference that also drops duplicates and keeps first-seen order; e.g.
        /// valid numbers 1, 2, 3, 4 with recorders on 2 and 4 send 1, 3.
        /// </summary>
        private void GetAvailableRecorderNumbers() {
            var numbers = this.validNumbers.Numbers;
            var recorders =
                XmlFileResolverMemoryResolver.ListProcess.Select(recorder => recorder.RecorderNumber);
            var availables = numbers.Except(recorders).ToList();
            SendToDisplays(new IntListValueEventArgs(availables));
        }

        /// <summary>
        /// Input is left empty because the function is output-only.
        /// </summary>
        protected override void Input(ValueEventArgs e) {
        }
    }
}
