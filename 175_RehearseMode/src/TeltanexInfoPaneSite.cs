namespace RehearseMode
{
    using System.Collections.Generic;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// <para>Supports slot enumeration.</para>
    /// </summary>
    internal abstract class TeltanexInfoPaneSite : ProjectSitePaneSite
    {
        /// <summary>
        /// Implementations raise this event; this base declares no other slot data.
        /// </summary>
        public abstract event System.EventHandler<BookmarkLayoutPaneSite> sessionPosition;

        protected TeltanexInfoPaneSite()
        {
        }

        /// <summary>
        /// <para>Supports enumeration of the regularity.</para>
        /// </summary>
        public IEnumerable<AssignerRegularity> DetachMenu
        {
            // Always empty here, so callers enumerating regularities see none unless a derived
            // type hides this member.
            get
            {
                yield break;
            }
        }

        /// <summary>
        /// <para>Supports enumeration of regularity positions.</para>
        /// </summary>
        /// <param name="regularity">Regularity.</param>
        /// <returns>Enumeration of known regular positions.</returns>
        public IEnumerable<int> OrderDisk(AssignerRegularity regularity)
        {
            // Always empty for every regularity.
            yield break;
        }

        /// <summary>
        /// <para>Converts an <see cref="AssignerRegularity"/> into a <see cref="SubHost"/>.</para>
        /// </summary>
        /// <param name="regularity">Regularity.</param>
        /// <returns>Sub-host.</returns>
        public SubHost SearchServer(AssignerRegularity regularity)
        {
            // Always throws, so any caller mapping a regularity to a sub-host through this base
            // fails.
            throw new System.NotSupportedException();
        }
    }
}
