namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The valid numbers.
    /// </summary>
    public sealed class OptionsTypeAspectToken : AssignerFunction
    {

        #region Fields

        /// <summary>
        /// Valid recorder numbers.
        /// </summary>
        private readonly List<int> previousVersion = new List<int>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsTypeAspectToken"/> class.
        /// </summary>
        /// <param name="queryID">
        /// The configuration manager.
        /// </param>
        internal OptionsTypeAspectToken(TextFileTableAspectToken queryID) : base("ValidRecorderNumbers", AssignerRegularity.OutputArray0Input, DisplayAs.Array)
        {
            // Rebuilds the list whenever a configuration is added.
            queryID.pathCache += this.Reduce;
            this.ProcessContext();
        }

        /// <summary>
        /// The configuration added.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The configured section.
        /// </param>
        private void Reduce(object queryID, IntValueEventArgs activeFont)
        {
            this.ProcessContext();
        }

        /// <summary>
        /// Update the output values and legends from the valid recorder numbers list.
        /// </summary>
        private void ProcessContext()
        {
            IntListValueEventArgs e;
            lock (this.previousVersion)
            {
                // Clear followed by refill under the lock means readers holding the lock never see
                // a half-built list.
                this.previousVersion.Clear();
                // 0 is always listed as a valid number ahead of the configured ones.
                this.previousVersion.Add(0);
                this.previousVersion.AddRange(EmulatorListAspectToken.UncheckRegistry);

                // Subscribers get a copy, so later rebuilds do not change lists that were already
                // sent.
                List<int> l = this.previousVersion.ToList();
                e = new IntListValueEventArgs(l);
            }

            // Displays are updated before the event, and both happen outside the lock.
            this.SendToDisplays(e);
            this.DeleteGroup(e);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a list of available recorder numbers.
        /// </summary>
        public IEnumerable<int> TestActivator
        {
            get
            {
                lock (this.previousVersion)
                {
                    // Returns a copy taken under the lock, so later rebuilds do not affect
                    // enumeration.
                    return this.previousVersion.ToList();
                }
            }
        }

        #endregion

        /// <summary>
        /// The valid numbers changed.
        /// </summary>
        public event EventHandler<IntListValueEventArgs> queryPosition;

        #region AssignerFunction overrides

        /// <summary>
        /// Input: does nothing.
        /// </summary>
        /// <param name="e">Ignored.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Send valid recorder numbers to subscribers.
        /// </summary>
        /// <param name="queryID">
        /// The <see cref="IntListValueEventArgs"/>.
        /// </param>
        private void DeleteGroup(IntListValueEventArgs queryID)
        {
            // Copying the delegate first avoids a race if the last subscriber leaves between the
            // check and the call.
            EventHandler<IntListValueEventArgs> e = this.queryPosition;
            if (e != null)
            {
                e(this, queryID);
            }
        }
    }
}
