#region

using System.Collections.Generic;
using PRIRORA.UtilsLib;

#endregion // Using Directives

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Registry that provides easy access to sub host labellers given a sub host ID.
    /// </summary>
    public sealed class SubHostLabellersRegistry : Singleton<SubHostLabellersRegistry>
    {
        /// <summary>
        /// Collection of sub host labellers indexed by sub host ID.
        /// </summary>
        private readonly Dictionary<SubHostID, ILabelsSubHost> labellersBySubHostId
            = new Dictionary<SubHostID, ILabelsSubHost>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SubHostLabellersRegistry"/> class. 
        /// </summary>
        public SubHostLabellersRegistry()
        {
            // Only the broadcast family gets a labeller, for EffectsLoop. Every other case has no
            // labeller, and GetLabeller returns null for it.
            if (Options.Options.IsBroadcastFamily) {
                this.RegisterLabeller(
                    new FixedSubHostLabeller(SubHostID.EffectsLoop, "MADI Port", "MADI"));
            }
        }

        /// <summary>
        /// Gets the registered labeller for the sub host with the given ID.
        /// </summary>
        /// <param name="subHostId">The sub host's ID.</param>
        /// <returns>Established labeller, null if one has not been registered for the given sub host ID.</returns>
        public ILabelsSubHost GetLabeller(SubHostID subHostId)
        {
            PriroraAssert.Assert(this.labellersBySubHostId != null);
            // Unregistered IDs return null, not an exception.
            return this.labellersBySubHostId.TryGetValueOrDefault(subHostId, null);
        }

        /// <summary>
        /// Registers a sub host labeller with the registry.
        /// </summary>
        /// <param name="subHostLabeller">The sub host labeller.</param>
        private void RegisterLabeller(ILabelsSubHost subHostLabeller)
        {
            // Registering the same sub host twice fails the assertion; Add would also throw
            // ArgumentException.
            PriroraAssert.Assert(!this.labellersBySubHostId.ContainsKey(subHostLabeller.SubHostId));
            this.labellersBySubHostId.Add(subHostLabeller.SubHostId, subHostLabeller);
        }

        /// <summary>
        /// Stub sub host labeller that returns predefined values.
        /// </summary>
        private class FixedSubHostLabeller : ILabelsSubHost
        {
            /// <summary>
            /// The sub host ID.
            /// </summary>
            private readonly SubHostID subHostId;

            /// <summary>
            /// The fixed title.
            /// </summary>
            private readonly string title;

            /// <summary>
            /// The fixed short name.
            /// </summary>
            private readonly string shortName;

            /// <summary>
            /// Initializes a new instance of the <see cref="FixedSubHostLabeller"/> class.
            /// </summary>
            /// <param name="subHostId">The sub host ID.</param>
            /// <param name="title">The title.</param>
            /// <param name="shortName">The short name.</param>
            public FixedSubHostLabeller(SubHostID subHostId, string title, string shortName)
            {
                this.subHostId = subHostId;
                this.title = title;
                this.shortName = shortName;
            }

            /// <summary>
            /// Gets the sub host identifier.
            /// </summary>
            public SubHostID SubHostId {
                get {
                    return this.subHostId;
                }
            }

            /// <summary>
            /// Gets the title.
            /// </summary>
            public string Title {
                get {
                    return this.title;
                }
            }

            /// <summary>
            /// Gets the short name of the sub host.
            /// </summary>
            public string ShortName {
                get {
                    return this.shortName;
                }
            }
        }
    }
}
