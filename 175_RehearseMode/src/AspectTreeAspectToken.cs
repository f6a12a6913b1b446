namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// The available recorder numbers.
    /// </summary>
    internal sealed class AspectTreeAspectToken : AssignerFunction
    {

        #region Fields

        /// <summary>
        /// Synchronized valid numbers generator.
        /// </summary>
        private readonly OptionsTypeAspectToken sessionID;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AspectTreeAspectToken"/> class.
        /// </summary>
        /// <param name="queryID">
        /// The valid.
        /// </param>
        public AspectTreeAspectToken(OptionsTypeAspectToken queryID) : base("AvailableRecorderNumbers", AssignerRegularity.OutputArray0Input, DisplayAs.Array)
        {
            this.sessionID = queryID;
            // Both the recorder request event and the valid-numbers event trigger a recompute,
            // since either side of the difference can change.
            GroupDesignerAspectToken.uriHandle += this.OrderRegistry;
            queryID.queryPosition += this.ClearOutline;
            // Publishes an initial list so displays are populated before the first change event.
            this.ProcessContext();
        }

        #endregion

        #region AssignerFunction overrides

        /// <summary>
        /// Input: ignored.
        /// </summary>
        /// <param name="e">Ignored.</param>
        protected override void Input(ValueEventArgs e)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// The request changed.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The e.
        /// </param>
        private void OrderRegistry(object queryID, EventArgs activeFont)
        {
            this.ProcessContext();
        }

        /// <summary>
        /// The valid numbers changed.
        /// </summary>
        /// <param name="queryID">
        /// The sender.
        /// </param>
        /// <param name="activeFont">
        /// The valid numbers.
        /// </param>
        private void ClearOutline(object queryID, IntListValueEventArgs activeFont)
        {
            this.ProcessContext();
        }

        /// <summary>
        /// Send the available numbers output.
        /// </summary>
        private void ProcessContext()
        {
            // TestActivator always includes 0 along with the configured numbers.
            IEnumerable<int> e = this.sessionID.TestActivator;
            IEnumerable<int> l = GroupDesignerAspectToken.ExitXmlFile.Select(queryID => queryID.SaveStub);
            // Except gives set difference with duplicates removed; for valid {0,1,2,3} and used
            // {2} the output is {0,1,3}.
            List<int> m = e.Except(l).ToList();
            this.SendToDisplays(new IntListValueEventArgs(m));
        }

        #endregion

    }
}
