using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;

using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice {

    /// <summary>
    /// A base class for digital interface processor I/O
    /// </summary>
    public class MenuContextServerLayout : DialogLoaderServerLayout {
        #region Fields
        /// <summary>
        /// Owner I/O; always yielded first by CopyOptions and used as the chain domain unless
        /// exactly one target is synced.
        /// </summary>
        private readonly Io io;
        private readonly Component[] targets;
        private readonly object syncRoot = new object();

        private GroupEventArgsServerLayout[] pathParameters;
        private OutlineFactoryServerLayout pathSettings;
        #endregion Fields

        #region Initializer
        /// <summary>
        /// Creates an unassociated device I/O with specified component(s) as target(s)
        /// </summary>
        /// <param name="io">The owner I/O</param>
        /// <param name="targets">Component(s) to sync with</param>
        public MenuContextServerLayout(Io io, params Component[] targets) {
            this.io = io;
            // The params array is kept as passed, so an empty call gives a zero-length array and
            // QuoteDockingPane then falls back to the owner I/O.
            this.targets = targets;
        }
        #endregion Initializer

        #region Public properties

        /// <summary>
        /// Returns devices I/O connector
        /// </summary>
        public Io Quote => io;

        /// <summary>
        /// Returns synced component(s)
        /// </summary>
        public IEnumerable<Component> CopyDomain => targets;

        /// <summary>
        /// Returns the owner I/O followed by the synced component(s)
        /// </summary>
        public IEnumerable<Domain> CopyOptions {
            get {
                // The owner comes before every target, so the sequence always has at least one
                // element.
                yield return Quote;

                foreach (var component in targets)
                    yield return component;

                yield break;
            }
        }

        /// <summary>
        /// Returns path parameter(s)
        /// </summary>
        public IEnumerable<GroupEventArgsServerLayout> ViewForm => pathParameters ?? Enumerable.Empty<GroupEventArgsServerLayout>();

        /// <summary>
        /// Retrieves io device's chain domain
        /// </summary>
        public Domain QuoteDockingPane => (targets.Length == 1) ? (Domain)targets[0] : Quote;

        /// <summary>
        /// Returns io device's path parameters
        /// </summary>
        public OutlineFactoryServerLayout ReduceSelection {
            get {
                // The lock keeps two threads from each creating a path settings instance on first
                // access.
                lock (syncRoot)
                    return pathSettings ?? (pathSettings = new OutlineFactoryServerLayout());
            }
        }
        #endregion Public properties

        #region Public methods
        /// <summary>
        /// Updates path parameter(s) and device's chain domain accordingly
        /// </summary>
        /// <param name="parameters">New parameter(s) to update</param>
        public void NavigateTeltanex(GroupEventArgsServerLayout[] parameters) {
            // The array is stored before the loop, so ViewForm and ToString reflect it even if a
            // later step throws. A null array makes the foreach throw.
            pathParameters = parameters;

            foreach (var pathParameter in pathParameters)
                pathParameter.UpdateCondition();

            var sieveParameters = from path in pathParameters
                                  select path.NetParameter;

            // Parameters are bound to one domain only: the single target when there is exactly
            // one, otherwise the owner I/O.
            var comparerParameters = ToolboxOptionsServerLayout.LoadPage(sieveParameters).ToArray();

            QuoteDockingPane.AssociateParameters(comparerParameters);
        }
        #endregion Public methods

        #region IDisposable
        /// <summary>
        /// Olayların tutulduğu alanı temizler
        /// </summary>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // Dropping the handlers first means CloneToolbox invoked during or after
                    // disposal reaches no subscriber.
                    rootMessage = null;

                    if (pathParameters != null) {
                        foreach (var pathParameter in pathParameters)
                            pathParameter.Dispose();

                        pathParameters = null;
                    }

                    (Quote as Domain).ClearParameters();

                    // Parameters are cleared on every synced component as well as the owner, not
                    // just on the chain domain that received them.
                    foreach (var component in CopyDomain)
                        (component as Domain).ClearParameters();
                }
            } finally { base.Dispose(disposing); }
        }
        #endregion IDisposable

        #region Public override methods
        /// <summary>
        /// Retrieves <see cref="MenuContextServerLayout"/> information.
        /// </summary>
        /// <returns>A string contains <see cref="MenuContextServerLayout"/> information.</returns>
        public override string ToString() {
            var owner = Quote;
            var targets = CopyDomain;

            // Quote and CopyDomain return constructor values that are never reassigned, so this
            // branch only applies when null was passed in.
            return owner is null || targets is null
                           ? "Detached device I/O"
                           : string.Format("{0} \"{1}\" [Components: {2}] [Parameters: {3}]",
                                            owner.IOStyle,
                                            owner.Name,
                                            targets.Select(t => t.Name).SearchPartition(false, true),
                                            pathParameters?.Length ?? 0);
        }
        #endregion Public override methods

        #region IoReferenceReplacedEventArgs
        /// <summary>
        /// Raised when it is necessary for the application to resolve one or more references to ports
        /// </summary>
        public event System.EventHandler<StoreServiceServerLayout> rootMessage;

        /// <summary>
        /// Raises <see cref="rootMessage"/> event.
        /// </summary>
        public void CloneToolbox(StoreServiceServerLayout nextPropStore) {
            // Settings index is one less than the owner I/O index; an index of 1 gives 0.
            nextPropStore.SettingsIndex = Quote.Index - 1;

            // Copying to a local means a handler removed on another thread between the check and
            // the call cannot cause a null invocation.
            var handler = rootMessage;
            handler?.Invoke(this, nextPropStore);
        }
        #endregion IoReferenceReplacedEventArgs
    }
}
