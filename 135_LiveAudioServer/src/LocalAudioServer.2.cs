using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.IO;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Convenience module to import a <see cref="T:PRIRORA.TempestDante.IODevice.Ownership.IInhibitsAutomaticLocalOwnership"/> determining
    /// whether an Audio Server has loaded a snapshot from its local XML file.
    /// </summary>
    [Export(typeof(IInhibitsAutomaticLocalOwnership))]
    internal sealed class SnapshotLoadingOwnershipInhibitor : IInhibitsAutomaticLocalOwnership { 
        private readonly SnapshotLoader snapshotLoader;
        [System.ComponentModel.Composition.ImportingConstructor]
        private SnapshotLoadingOwnershipInhibitor(SnapshotLoader loader) { snapshotLoader = loader; }
        /// <summary>
        /// Ownership is held off for any address and state while a snapshot is loading, and allowed
        /// otherwise.
        /// </summary>
        bool IInhibitsAutomaticLocalOwnership.InhibitsAutomaticOwnership(Address address, OwnershipState state) { return snapshotLoader.IsLoadingSnapshot; }
    }
    /// <summary>
    /// Convenience module that manages <see cref="PrimaryBlacklightPortDriver" />'s preference for a
    /// Blacklight port's "Live to Broadcast Compatibility Mode" on a Net Audio Server.
    /// </summary>
    /// <remarks>
    /// The attribution for the inclusion of this component on a Net Audio Server.
    /// </remarks>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class LiveToBroadcastCompatibilityModeManager : MenuItemHelperGroupAttribute, IServerBootstrapComponent { 
        private readonly BlacklightPortDriversManager portDriversManager;
        [System.ComponentModel.Composition.ImportingConstructor]
        private LiveToBroadcastCompatibilityModeManager(BlacklightPortDriversManager driversManager, GlobalMadiOnBlacklightController madiController) : base(madiController) { TraceConstruction(); portDriversManager = driversManager; portDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt); }
        public void TraceConstruction() { this.TraceConstructionExtension(); }
        /// <summary>
        /// Device-type handlers are attached to each primary port driver once, when the drivers are
        /// built, and then the current mode is applied to all of them.
        /// </summary>
        private void OnPortDriversBuilt(object sender, EventArgs e) { foreach (PrimaryBlacklightPortDriver portDriver in PrimaryPortDrivers) { PriroraAssert.Assert(portDriver != null, "primaryBlacklightPort != null"); portDriver.DetectedDeviceTypeChanged += OnDetectedDeviceTypeChanged; } ApplyCompatibilityMode(); }
        private IEnumerable<PrimaryBlacklightPortDriver> PrimaryPortDrivers { get { return portDriversManager.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>(); } }
        private void OnDetectedDeviceTypeChanged(object sender, EventArgs e) { SplitClientAndClearServer(); }
        /// <summary>
        /// After the base handling runs, the mode is pushed again so that every primary port
        /// reflects the new menu state.
        /// </summary>
        public override void CheckMenuItemAndClearServer() { base.CheckMenuItemAndClearServer(); ApplyCompatibilityMode(); }
        /// <summary>
        /// The null check on the driver list guards calls made before the drivers have been built.
        /// </summary>
        private void ApplyCompatibilityMode() { if (portDriversManager.AllBlacklightPortDrivers != null) foreach (PrimaryBlacklightPortDriver portDriver in PrimaryPortDrivers) { portDriver.IsInLiveToBroadcastCompatibilityMode = ReplacePathAndClearServer; } }
    }
    /// <summary>
    /// Convenience module that returns the preferred NIC names upon which to listen for Dante Controller connections.
    /// </summary>
    internal sealed class ConsoleNicsSpecificationProvider : IProvidesNicsSpecification { 
        private readonly ConsoleDanteNicsReadinessDetector readinessDetector;
        /// <summary>
        /// The readiness detector exists only on a console. Off a console it stays null, and
        /// GetSpecification returns before touching it.
        /// </summary>
        public ConsoleNicsSpecificationProvider() { if (IsOnConsole) { readinessDetector = new ConsoleDanteNicsReadinessDetector(); readinessDetector.AdaptersBecameReady += OnAdaptersBecameReady; } }
        /// <summary>
        /// Console behaviour can be simulated, but only where embedded network hardware is present.
        /// </summary>
        private static bool IsOnConsole { get { return ProcessUtil.IsOnAConsole || (ProcessUtil.PretendOnAConsole && ProcessUtil.HasEmbeddedNetworkHardware); } }
        private static bool IsNotOnConsole { get { return !IsOnConsole; } }
        /// <summary>
        /// Gets an <see cref="IEnumerable{T}"/>, T = <see cref="ConfigurationMode"/>, enumerating
        /// the configurations of this system to attempt, according to the priority they should be tried in.
        /// </summary>
        public IEnumerable<ConfigurationMode> ConfigurationModesInPriorityOrder { get { if (IsNotOnConsole) { if (ProcessUtil.IsInDevelopmentMode) yield return ConfigurationMode.Unconfigured; yield return default(ConfigurationMode); } else if (IsOnConsole) { yield return ConfigurationMode.AudioServer; if (ProcessUtil.IsInDevelopmentMode) yield return ConfigurationMode.Unconfigured; } } }
        /// <summary>
        /// Off a console the result is ready with no specification. On a console the result is not
        /// ready until both adapter names can be obtained, and SpecificationBecameReady signals
        /// when to ask again.
        /// </summary>
        NicsSpecification IProvidesNicsSpecification.GetSpecification(out bool isReady) { if (IsNotOnConsole) { isReady = true; return null; } string primaryName, secondaryName; if (!readinessDetector.GetNetworkAdapterNames(out primaryName, out secondaryName)) { isReady = false; return null; } isReady = true; return new NicsSpecification() { PrimaryInterfaceName = primaryName, SecondaryInterfaceName = secondaryName }; }
        public event EventHandler SpecificationBecameReady;
        private void OnSpecificationBecameReady() { SpecificationBecameReady?.Invoke(this, EventArgs.Empty); }
        private void OnAdaptersBecameReady(object sender, EventArgs e) { OnSpecificationBecameReady(); }
    }
    /// <summary>
    /// Convenience module that exports the appropriate <see langword="interface"/>s by which the underlying BulkIO and Blacklight
    /// libraries can obtain the <see cref="IoCommandLevel"/>'s <see cref="CmdLevel"/>.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesBulkIoCmdLevel))]
    [Export(typeof(IProvidesBlacklightCmdLevel))]
    internal sealed class IoCmdLevelProvider : IProvidesBulkIoCmdLevel, IProvidesBlacklightCmdLevel { 
        ///<summary>A property provided to satisfy <see cref="IProvidesBulkIoCmdLevel.CmdLevel"/>.</summary>
        CmdLevel IProvidesBulkIoCmdLevel.CmdLevel { get { return Singleton<IoCommandLevel>.Instance.CmdLevel; } }
        ///<summary>A property provided to satisfy <see cref="IProvidesBlacklightCmdLevel.CmdLevel"/>.</summary>
        CmdLevel IProvidesBlacklightCmdLevel.CmdLevel { get { return Singleton<IoCommandLevel>.Instance.CmdLevel; } }
    }
    /// <summary>
    /// Convenience module that closes registration of the <see cref="DeviceManager"/>'s MADI port range drivers during server bootstrapping.
    /// </summary>
    /// <remarks>
    /// The attribution for the inclusion of this component on a Net Audio Server.
    /// </remarks>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class MadiPortRangeRegistrationCloser : ServerBootstrapComponent { 
        [System.ComponentModel.Composition.ImportingConstructor]
        private MadiPortRangeRegistrationCloser(DeviceManager deviceManager) { deviceManager.MadiPortRangeDrivers.CloseRegistration(); }
    }
}
