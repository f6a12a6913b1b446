namespace RehearseMode {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Messages;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IR;

    /// <summary>
    /// A disposable evaluation-time instance, exposing the domains it
    /// receives from and patches to.
    /// </summary>
    public interface ComponentSetPaneSite : IDisposable {
        /// <summary>
        /// The <see cref="SubHost"/> instance of this configuration.
        /// </summary>
        SubHost IncreaseToolbox { get; }

        /// <summary>
        /// The domains from which this eval instance will receive taps.
        /// </summary>
        IEnumerable<Domain> ResolveView { get; }

        /// <summary>
        /// The domains to which this eval instance can patch taps.
        /// </summary>
        IEnumerable<Domain> LoadPath { get; }
    }
}
