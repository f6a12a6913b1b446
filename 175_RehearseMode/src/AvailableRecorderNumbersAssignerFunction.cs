using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;

namespace RehearseMode
{
    /// <summary>
    /// An object of this type represents an assignment for available recorder numbers.
    /// </summary>
    internal sealed class AvailableRecorderNumbersAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// The <see cref="ValidRecorderNumbersAssignerFunction"/> object giving the valid recorder
        /// numbers.
        /// </summary>
        private readonly ValidRecorderNumbersAssignerFunction validRecorderNumbers;
        
        public AvailableRecorderNumbersAssignerFunction(ValidRecorderNumbersAssignerFunction validRecorderNumbers)
            : base("AvailableRecorderNumbers",
                   AssignerRegularity.Recorder,
                   0,
                   0,
                   DisplayAs.Enum,
                   null,
                   InputValidity.IntegerList,
                   OutputValidity.Integer,
                   DisplayUnits.Number)
        {
            this.validRecorderNumbers = validRecorderNumbers;
            // The available numbers are recomputed whenever either the recorder list or the valid
            // numbers change. The initial call makes sure displays start with a value.
            PartitionResolverGroupAttribute.lockList += OnRecorderListChanged;
            validRecorderNumbers.NumbersChanged += OnNumbersChanged;
            UpdateAvailableNumbers();
        }

        /// <summary>
        /// Invoked when the list of recorders changes.
        /// </summary>
        /// <param name="sender">The raising object.</param>
        /// <param name="e">Event arguments.</param>
        private void OnRecorderListChanged(object sender, System.EventArgs e)
        {
            UpdateAvailableNumbers();
        }

        /// <summary>
        /// Invoked when the <see cref="ValidRecorderNumbersAssignerFunction.NumbersChanged"/> event is
        /// raised for the object.
        /// </summary>
        /// <param name="sender">The raising object.</param>
        /// <param name="e">Event arguments.</param>
        private void OnNumbersChanged(object sender, IntListValueEventArgs e)
        {
            UpdateAvailableNumbers();
        }

        /// <summary>
        /// Updates the available values for the control.
        /// </summary>
        private void UpdateAvailableNumbers()
        {
            var currentNumbers = validRecorderNumbers.Numbers;
            var usedNumbers =
                PartitionResolverGroupAttribute.RemoveDrive.Select(recorder => recorder.RecorderNumber);
            // The available numbers are the valid numbers minus those in use by a recorder. Except
            // also removes duplicates. For example, valid {1,2,3} with recorder numbers {0,2}
            // gives [1,3].
            var validNumbers = currentNumbers.Except(usedNumbers).ToList();
            SendToDisplays(new IntListValueEventArgs(validNumbers));
        }

        /// <summary>
        /// No effect.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
