namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;

    /// <summary>A regulars event token.</summary>
    public class AssistantProviderAspectToken : EventArgs
    {
        /// <summary>The queryID.</summary>
        private readonly AssignerRegularity[] queryID;

        /// <summary>Initializes a new instance of the AssistantProviderAspectToken class.</summary>
        /// <param name="queryID">The query ID.</param>
        public AssistantProviderAspectToken(IEnumerable<AssignerRegularity> queryID)
        {
            // The input is copied at construction, so a later change to the source sequence does
            // not change this event's data.
            this.queryID = queryID.ToArray();
        }

        /// <summary>Gets the regulars.</summary>
        /// <value>The regulars.</value>
        public AssignerRegularity[] AttachFile
        {
            // Every read returns a new copy, so a caller that changes the array cannot alter what
            // other handlers see.
            get { return (AssignerRegularity[])queryID.Clone(); }
        }
    }
}
