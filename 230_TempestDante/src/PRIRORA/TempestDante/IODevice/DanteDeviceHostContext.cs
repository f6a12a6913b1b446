using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// MEF component that provides access to information available in the Dante/IO device driver host.
    /// </summary>
    /// <remarks>
    /// This IPartImportsSatisfiedNotification is expected to be instantiated only once per AppDomain.
    /// </remarks>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ViewAttributeMemoryResolver))]
    internal sealed class DanteDeviceHostContext : IPartImportsSatisfiedNotification, ViewAttributeMemoryResolver
    {
        [Import]
        private ActivitySetMemoryResolver browsedDevices;
        [Import]
        private MeteringServer meteringServer;
        [Import]
        private ConditionScopeMemoryResolver conMonContext;
        [Import]
        private WelveZo.Device.RenraTroMessagingGateway messagingGateway;
        [Import]
        private IEnvironment environment;
        [Import(AllowDefault = true)]
        private IProvidesGroupingIds groupingIdsProvider;

        /// <summary>
        /// Gets the MEF object containing the list of known browse-based device driver objects.
        /// </summary>
        public ActivitySetMemoryResolver BrowsedDevices
        {
            get
            {
                return browsedDevices;
            }
        }

        /// <summary>
        /// Gets the MEF object containing the meter slot manager object.
        /// </summary>
        public MeteringServer MeteringServer
        {
            get
            {
                return meteringServer;
            }
        }

        /// <summary>
        /// Gets the con mon client from the MEF World import
        /// </summary>
        public DanteDotNet.ConMon.Client ConMonClient
        {
            get
            {
                return conMonContext.FreeEmulator;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the view should display devices in the Top and Bottom groups instead of all known devices.
        /// </summary>
        public bool ShowGroupedDevices
        {
            get
            {
                // The grouped view is shown whenever DetachDisk is false on the current group.
                return !conMonContext.ChangeGroup.DetachDisk;
            }
        }

        /// <summary>
        /// Gets the ConMon messaging gateway object.
        /// </summary>
        public WelveZo.Device.RenraTroMessagingGateway MessagingGateway
        {
            get
            {
                return messagingGateway;
            }
        }

        /// <summary>
        /// Gets the global environment object.
        /// </summary>
        /// <seealso cref="PRIRORA.IODevice.IEnvironment"/>
        public IEnvironment GlobalEnvironment
        {
            get
            {
                return environment;
            }
        }

        /// <summary>
        /// Falls back to the default grouping provider when no IProvidesGroupingIds part is
        /// exported, since the import allows default.
        /// </summary>
        public IProvidesGroupingIds GroupingIdsProvider
        {
            get
            {
                return groupingIdsProvider ?? DefaultDeviceGroupingIdsProvider.Instance;
            }
        }

        /// <summary>
        /// MEF callback to indicate import of MEF components is now complete.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Runs once all imports are set, so environment and gateway are both available when
            // the gateway is registered as a service.
            environment.Services.Register(MessagingGateway);
        }

        void ViewAttributeMemoryResolver.DisposeIcon(DanteDotNet.ConMon.Client client)
        {
            // Each client handed to this callback is registered with the environment services,
            // including null when none is available.
            environment.Services.Register(client);
        }
    }
}
