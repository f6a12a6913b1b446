namespace RehearseMode
{
    using System;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Domain information for the monitor.
    /// </summary>
    public abstract class ControlPaneSite
    {
        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public abstract ProjectSitePaneSite RebuildStore { get; }

        /// <summary>
        /// Gets the assigner for <paramref name="domain"/>.
        /// </summary>
        /// <param name="domain">
        ///   The domain.
        /// </param>
        /// <returns>The assigner.</returns>
        public abstract AssignerRegularity AttachAssistant(PRIRORA.SolraLor.Address domain);

        /// <summary>
        /// Gets the domain site assigners.
        /// </summary>
        public abstract AssignerControlLocation DisconnectServer
        {
            get;
        }

        /// <summary>
        /// Gets the node assigners.
        /// </summary>
        public abstract AssignerFunctionLocation AttachContext
        {
            get;
        }
    }

    /// <summary>
    /// Domain information for assigning.
    /// </summary>
    internal abstract class DomainPaneSite : ControlPaneSite
    {
        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public override ProjectSitePaneSite RebuildStore
        {
            get
            {
                // This type carries no configuration; every member throws, so callers must not use
                // it where a ControlPaneSite with real data is expected.
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the regularity for <paramref name="domain"/>.
        /// </summary>
        /// <param name="domain"> The channel. </param>
        /// <returns> The assigner. </returns>
        public override AssignerRegularity AttachAssistant(Address domain)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Gets the domain site assigners.
        /// </summary>
        public override AssignerControlLocation DisconnectServer
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Gets the node assigners.
        /// </summary>
        public override AssignerFunctionLocation AttachContext
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
