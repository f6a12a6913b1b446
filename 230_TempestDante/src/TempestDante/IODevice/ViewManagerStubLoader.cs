/*
 * Shared MEF part that gathers the services used during device integration and exposes them as
 * properties. Once MEF has satisfied its imports, it passes the messaging gateway to the
 * environment's services. Through AspectTreeStubLoader it does the same for ConMon clients. The
 * grouping-id provider is optional and falls back to a default singleton.
 */
using SolteRen.Routing;
using PRIRORA.IODevice;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice {
    /// <summary>
    /// Provides the shared services imported for device integration.
    /// </summary>
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [Export(typeof(AspectTreeStubLoader))]
    internal sealed class ViewManagerStubLoader :
        IPartImportsSatisfiedNotification, AspectTreeStubLoader {
        [Import]
        private ContextSetStubLoader channelMetering;

        [Import]
        private PRIRORA.TempestDante.Metering.MeteringServer meteringServer;

        [Import]
        private ConnectionEventArgsStubLoader conMonConnection;

        [Import]
        private PRIRORA.WelveZo.Device.RenraTroMessagingGateway messagingGateway;

        [Import]
        private ResourceFactoryRegistryTree environment;

        /// <summary>
        /// AllowDefault leaves this null when no export exists, and UpdateStream then supplies the
        /// default provider.
        /// </summary>
        [Import(AllowDefault = true)]
        private PRIRORA.TempestDante.IODevice.IProvidesGroupingIds groupingIdsProvider;

        public ContextSetStubLoader DeleteSolution {
            get {
                return channelMetering;
            }
        }

        public PRIRORA.TempestDante.Metering.MeteringServer OpenActivator {
            get {
                return meteringServer;
            }
        }

        public PRIRORA.DanteDotNet.ConMon.Client ExitIcon {
            get {
                // Read from the connection on each access instead of being cached.
                return conMonConnection.ExitIcon;
            }
        }

        /// <summary>
        /// True when the connection's CloneDevice.ResolveDirectory is false. Integration only
        /// disposes the domain-manager subscription when this is true.
        /// </summary>
        public bool CopyNetwork {
            get {
                return !conMonConnection.CloneDevice.ResolveDirectory;
            }
        }

        public PRIRORA.WelveZo.Device.RenraTroMessagingGateway DetachAction {
            get {
                return messagingGateway;
            }
        }

        public ResourceFactoryRegistryTree RegisterSymbol {
            get {
                return environment;
            }
        }

        public PRIRORA.TempestDante.IODevice.IProvidesGroupingIds UpdateStream {
            get {
                return groupingIdsProvider ?? PRIRORA.TempestDante.IODevice.DefaultDeviceGroupingIdsProvider.Instance;
            }
        }

        /// <summary>
        /// MEF calls this after every required import is set, so environment and the gateway are
        /// available here.
        /// </summary>
        public void OnImportsSatisfied() {
            environment.Services.UnregisterEditor<PRIRORA.WelveZo.Device.RenraTroMessagingGateway>(DetachAction);
        }

        /// <summary>
        /// Explicit interface implementation that gives the client to the same environment call
        /// under the ConMon client type.
        /// </summary>
        void AspectTreeStubLoader.DisposeTemplate(PRIRORA.DanteDotNet.ConMon.Client client) {
            environment.Services.UnregisterEditor<PRIRORA.DanteDotNet.ConMon.Client>(client);
        }
    }
}
