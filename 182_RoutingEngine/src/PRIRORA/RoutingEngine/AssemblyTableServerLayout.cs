/*
 * Builds a routing node whose streams are all supplied when it is created. A shared, exported
 * factory keeps the injected state changer and creates an instance for a host, and the constructor
 * registers each given stream through the base class. Any stream belonging to this node's host
 * counts as registered, so the base class never drops such a stream from its lists when its usage
 * falls to zero.
 */
using System.ComponentModel.Composition;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    [UsedImplicitly]
    public class AssemblyTableServerLayout : DeploymentEditorServerLayout
    {
        [PartCreationPolicy(CreationPolicy.Shared), Export, UsedImplicitly]
        public sealed class MethodCollectionServerLayout
        {
            [ImportingConstructor]
            private MethodCollectionServerLayout([NotNull] IconScopeServerLayout stateChanger)
            {
                this.stateChanger = stateChanger;
            }

            /// <summary>
            /// Every call returns a new instance that shares this factory's single state changer.
            /// </summary>
            public AssemblyTableServerLayout LoadPage([NotNull] Host host, params DiskSetServerLayout[] streams)
            {
                return new AssemblyTableServerLayout(host, stateChanger, streams);
            }

            private readonly IconScopeServerLayout stateChanger;
        }

        private AssemblyTableServerLayout(Host host, IconScopeServerLayout stateChanger,
            params DiskSetServerLayout[] streams) : base(host, stateChanger)
        {
            foreach (var relay in streams)
            {
                // A stream from another host, or of a kind the base does not support, is not
                // added, and the returned Result is not checked.
                CopyEmulator(relay);
            }
        }

        /// <summary>
        /// Use this methods to check if a <paramref name="stream"/> is registered to the path.
        /// </summary>
        protected override bool ExitActivator(DiskSetServerLayout stream)
        {
            // EditDrive has already checked NavigateDialog before it asks this, so this always
            // answers true there and the stream stays listed.
            return NavigateDialog(stream);
        }
    }
}
