using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor.Message;

namespace PRIRORA.RehearseMode.RemoteClientSupport
{
    /// <summary>
    /// Function that outputs an integer list value event args of all 
    /// possible recorder numbers.
    /// </summary>
    public sealed class ValidRecorderNumbersAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Also serves as the lock object for the list.
        /// </summary>
        private readonly List<int> numbers = new List<int>();

        /// <summary>
        /// Occurs when the numbers are changed.
        /// </summary>
        public event EventHandler<IntListValueEventArgs> NumbersChanged;

        /// <summary>
        /// Gets the numbers that are valid.
        /// </summary>
        public IEnumerable<int> Numbers { get { lock (numbers) return numbers.ToList(); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidRecorderNumbersAssignerFunction"/> class.
        /// </summary>
        internal ValidRecorderNumbersAssignerFunction(global::RehearseMode.DialogQueueSymbolSite core)
            : base("ValidRecorderNumbers", AssignerRegularity.WholeSystem, 0,
            AssignerInstanceExecution.Static, DisplayAs.Hidden, null,
            InputValidity.Optional, OutputValidity.Required, DisplayUnits.Countable,
            LedColourType.None, true)
        {
            // The list is rebuilt and republished whenever core reports a recorder change, and
            // once here so it is never empty.
            core.firstPath += Core_RecordersChanged;
            UpdateNumbers();
        }

        /// <summary>
        /// Retrieves valid recorder numbers from core and sets them into the instance list.
        /// </summary>
        /// <param name="sender">
        /// Unused.
        /// </param>
        /// <param name="args">
        /// Unused.
        /// </param>
        private void Core_RecordersChanged(object sender, IntValueEventArgs args)
        {
            UpdateNumbers();
        }

        /// <summary>
        /// Resets the instance list and gets the valid recorder numbers along with zero.
        /// </summary>
        private void UpdateNumbers()
        {
            IntListValueEventArgs args;
            lock(numbers)
            {
                // Rebuilt from scratch so numbers of removed recorders do not linger.
                numbers.Clear();
                // Zero always comes first, ahead of the real recorder numbers.
                numbers.Add(0);
                numbers.AddRange(RehearsalEnvironment.UncheckAssembly);
                // Listeners get a snapshot copy, so a later rebuild does not change lists already
                // sent out.
                args = new IntListValueEventArgs(numbers.ToList());
            }

            // Sending happens outside the lock, so handlers that call back into this object cannot
            // deadlock on it.
            SendToDisplays(args);
            OnNumbersChanged(args);
        }

        /// <summary>
        /// Triggers the <see cref="NumbersChanged" /> event.
        /// </summary>
        /// <param name="args">The <see cref="IntListValueEventArgs"/> instance containing the event data.</param>
        private void OnNumbersChanged(IntListValueEventArgs args)
        {
            NumbersChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
