namespace RehearseMode
{
    using System;

    using PRIRORA.NetworkTypes;

    /// <summary>A regular event token.</summary>
    public class DiskListAspectToken : EventArgs
    {
        /// <summary>The queryID.</summary>
        private readonly AssignerRegularity queryID;

        /// <summary>Initializes a new instance of the DiskListAspectToken class.</summary>
        /// <param name="queryID">The query ID.</param>
        public DiskListAspectToken(AssignerRegularity queryID)
        {
            // Only the reference is stored; a null regularity is accepted without a check.
            this.queryID = queryID;
        }

        /// <summary>Gets the regular.</summary>
        /// <value>The regular.</value>
        public AssignerRegularity AttachFile
        {
            get { return queryID; }
        }
    }
}
