namespace RehearseMode {
    using System;
    using System.Collections.Generic;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// For identifying recorders.
    /// </summary>
    public interface ProjectSitePaneSite {
        /// <summary>
        /// The identifiers of recorders.
        /// </summary>
        IEnumerable<AssignerRegularity> DetachMenu { get; }

        /// <summary>
        /// The <see cref="SubHost"/> instance at which the recorder at
        /// <paramref name="childHandler"/> is rehearsed.
        /// </summary>
        /// <param name="childHandler">
        /// Unique key of the recorder to retrieve.
        /// </param>
        SubHost SearchServer(AssignerRegularity childHandler);

        /// <summary>
        /// The actor IDs of the recorder at <paramref name="childHandler"/>.
        /// </summary>
        IEnumerable<Int32> OrderDisk(AssignerRegularity childHandler);

        /// <summary>
        /// Raised when a recorder is added to the set identified here; the event argument carries
        /// the change.
        /// </summary>
        event EventHandler<BookmarkLayoutPaneSite> sessionPosition;
    }
}
