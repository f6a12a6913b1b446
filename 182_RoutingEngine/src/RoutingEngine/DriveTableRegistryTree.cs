using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine {
    /// <summary>
    ///     This class wraps a <see cref="Connection" /> as well as the <see cref="PRIRORA.SolraLor.Signals" /> and <see cref="TemplateSetRegistryTree" />
    ///     for a route query.
    /// </summary>
    public sealed class DriveTableRegistryTree {
        /// <summary>
        /// The slot is nullable, so "not set" is kept apart from slot 0.
        /// </summary>
        private readonly TemplateSetRegistryTree target;
        private readonly Connection connection;
        private readonly PRIRORA.SolraLor.Signals signals;
        private short? slot;

        internal DriveTableRegistryTree(TemplateSetRegistryTree target, PRIRORA.SolraLor.Signals signals,
                                 Connection connection) {
            this.target = target;
            this.connection = connection;
            this.signals = signals;
        }

        /// <summary>
        ///     The <see cref="TemplateSetRegistryTree" /> object being routed to.
        /// </summary>
        public TemplateSetRegistryTree UnregisterEditor {
            get {
                return target;
            }
        }

        /// <summary>
        ///     The <see cref="Connection" /> used to route to <see cref="UnregisterEditor" />.
        /// </summary>
        public Connection InsertPane {
            get {
                return connection;
            }
        }

        /// <summary>
        ///     The <see cref="PRIRORA.SolraLor.Signals" /> used on <see cref="InsertPane" />.
        /// </summary>
        public PRIRORA.SolraLor.Signals LoadControl {
            get {
                return signals;
            }
        }

        /// <summary>
        ///     Gets or sets the slot specification of <see cref="UnregisterEditor" /> on <see cref="InsertPane" />.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        ///     If <see cref="NavigateSolution" /> is <c>false</c> and <see cref="QuoteOptions" /> is
        ///     called.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">If the slot  has already been set.</exception>
        public short QuoteOptions {
            get {
                if (slot == null)
                    throw new System.InvalidOperationException("Slot has not been set.");

                return (short) slot;
            }
            // Write-once: a second assignment throws, even with the same value.
            set {
                if (slot != null)
                    throw new System.InvalidOperationException("Slot has already been set.");

                slot = value;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether route has a slot specification.
        /// </summary>
        public bool NavigateSolution {
            get {
                return slot != null;
            }
        }
    }
}
