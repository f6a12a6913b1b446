/*
 * Init performs one-time setup in a fixed order. It adds the memento types to the snapshotter and
 * then initialises it. Next it registers three vendor message handlers and the specifier and
 * provider objects produced by the supplied factory delegates. Last, it initialises the active
 * owner enforcer. PostInit is a separate step that registers a default host validator under the
 * None classification. CoreComponentsInitialiserFactories only carries the three delegates into
 * Init.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.ConMon;
using BrineLinMessageHandler = PRIRORA.DanteBrineLinVendor.Implementation.Messaging.MessageHandler;
using PriroraMessageHandler = PRIRORA.WelveZo.Implementation.Messaging.MessageHandler;
using ZenbeniaMessageHandler = PRIRORA.DanteZenbeniaVendor.Implementation.Messaging.MessageHandler;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Validation;
using PRIRORA.WelveZo.Device;
using PRIRORA.DanteDotNet;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Provides one-time initialisation of core components required by TempestDante.IODevice extensions.
    /// </summary>
    public static class CoreComponentsInitialiser
    {
        /// <summary>
        /// Instantiates various components used by TempestDante.IODevice extensions and initialises the relevant
        /// factories.
        /// </summary>
        public static void Init(CoreComponentsInitialiserFactories factories)
        {
            // Both memento types are added before the snapshotter's Initialise call on the
            // following statement.
            DanteDeviceConfigurationSnapshotter.AddKnownTypes(new[]
            {
                typeof(DanteDeviceConfigurationMemento), typeof(SerialDanteDeviceConfigurationMemento)
            });

            DanteDeviceConfigurationSnapshotter.Instance.Initialise();

            // One singleton is registered for each of the three aliased MessageHandler types, all
            // into the same shared collection.
            VendorMessageHandlerCollection.Instance.RegisterVendorMessageHandler(
                PriroraMessageHandler.Instance);
            VendorMessageHandlerCollection.Instance.RegisterVendorMessageHandler(
                BrineLinMessageHandler.Instance);
            VendorMessageHandlerCollection.Instance.RegisterVendorMessageHandler(
                ZenbeniaMessageHandler.Instance);

            // Each factory delegate is invoked here once per Init call, and its result is
            // registered with the matching singleton; a null delegate throws at this point.
            global::PRIRORA.WelveZo.Device.DevicesBehaviourSpecifier.Instance.RegisterSpecifier(
                factories.DevicesBehaviourSpecifierFactory());
            EnvironmentConfigurationSpecifier.Instance.RegisterSpecifier(
                factories.EnvironmentConfigurationSpecifierFactory());
            GroupingIdsProvider.Instance.RegisterProvider(factories.GroupingIdsProviderFactory());

            ActiveOwnerEnforcer.Instance.Initialise();
        }

        /// <summary>
        /// Kept apart from Init; it reaches the environment's host validator and registers a new
        /// DefaultDanteDeviceHostValidator for Classification.None.
        /// </summary>
        public static void PostInit()
        {
            TempestDanteEnvironmentImpl.Instance.DanteHostValidator
                .RegisterDanteDeviceHostValidator(
                    NetworkTypes.IODevice.Classification.None, new DefaultDanteDeviceHostValidator());
        }
    }


    /// <summary>
    /// Holds the three factory delegates that Init invokes. The constructor stores them as given
    /// without checking for null, so a null delegate fails only when Init calls it.
    /// </summary>
    public class CoreComponentsInitialiserFactories
    {
        private readonly Func<ISpecifiesEnvironmentConfiguration> environmentConfigurationSpecifierFactory;
        private readonly Func<ISpecifiesDevicesBehaviour> devicesBehaviourSpecifierFactory;
        private readonly Func<IProvidesGroupingIds> groupingIdsProviderFactory;

        public CoreComponentsInitialiserFactories(Func<ISpecifiesEnvironmentConfiguration> environmentConfigurationSpecifierFactory, Func<ISpecifiesDevicesBehaviour> devicesBehaviourSpecifierFactory, Func<IProvidesGroupingIds> groupingIdsProviderFactory)
        {
            this.environmentConfigurationSpecifierFactory = environmentConfigurationSpecifierFactory;
            this.devicesBehaviourSpecifierFactory = devicesBehaviourSpecifierFactory;
            this.groupingIdsProviderFactory = groupingIdsProviderFactory;
        }

        public Func<ISpecifiesEnvironmentConfiguration> EnvironmentConfigurationSpecifierFactory
        {
            get { return environmentConfigurationSpecifierFactory; }
        }
        public Func<ISpecifiesDevicesBehaviour> DevicesBehaviourSpecifierFactory
        {
            get { return this.devicesBehaviourSpecifierFactory; }
        }
        public Func<IProvidesGroupingIds> GroupingIdsProviderFactory { get { return this.groupingIdsProviderFactory; } }
    }
}
