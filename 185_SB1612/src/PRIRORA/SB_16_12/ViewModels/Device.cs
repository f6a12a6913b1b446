/*
 * Defines the device view models for the two SB 16.12 variants. It also defines the
 * operating-level component and the classification handlers that create each variant. A handler
 * tied to a classification string builds a new device view model. The device constructor then
 * creates its child components, stores them as interface-typed assignable components and registers
 * them as children. The A variant composes operating level, ownership, analogue and RENSAVIA
 * channels, network modules and two action switches. The B variant composes only compensated
 * operating level, ownership and channels. Both derive a 1-based scope specifier from Index.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PRIRORA.SB_16_12.ViewModels
{
    public sealed class OperatingLevelViewModel : ContainerViewModel, IOperatingLevel
    {
        /// <summary>
        /// A snapshot taken at construction: the ObservableCollection constructor copies
        /// OperatingLevels.Values, so later changes to that source are not reflected. The read-only
        /// wrapper stops callers from editing the list.
        /// </summary>
        private readonly ReadOnlyObservableCollection<int> supportedValues;

        public OperatingLevelViewModel()
        {
            supportedValues = new ReadOnlyObservableCollection<int>(new ObservableCollection<int>(OperatingLevels.Values));

            // The operating level is held as a real-valued control that exposes integer values,
            // and it is the only child.
            AddChildren(
                Value = new RealAsIntAssignerControlViewModel());
        }

        public ReadOnlyObservableCollection<int> SupportedValues => supportedValues;

        [AssignableControl("OperatingLevel", "SB_16_12.DeviceA.OperatingLevel")]
        public RealAsIntAssignerControlViewModel Value { get; private set; }
    }

    [DeviceClassification("SB 16.12", false)]
    public sealed class SB_16_12_A_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        /// <summary>
        /// Builds a fresh A-variant instance on every call, and nothing is cached.
        /// </summary>
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new SB_16_12_A_ViewModel();
        }
    }

    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("NetIoSB1612A.")]
    [DeviceClassification("SB 16.12", false)]
    public class SB_16_12_A_ViewModel : SB_16_12_ViewModel, IOwnable, INotifyPropertyChanged, IHasChannels, IHasRensaviaChannels, IHasOperatingLevel, IHasDanteModules, IHasSrcOnSecondDanteModule, IHasRecalibrateAll, IResettable
    {
        /// <summary>
        /// The A variant has 16 analogue inputs, 8 analogue outputs, 4 RENSAVIA inputs, 4 RENSAVIA outputs
        /// and 2 network audio modules. The second-module property below depends on there being at
        /// least two modules.
        /// </summary>
        public SB_16_12_A_ViewModel()
            : this(
                  analogueInputCount: 16,
                  analogueOutputCount: 8,
                  rensaviaInputCount: 4,
                  rensaviaOutputCount: 4,
                  danteModuleCount: 2
            )
        {
        }

        /// <summary>
        /// The counts arrive through the public constructor. The three fixed base arguments are the
        /// same as in the B variant.
        /// </summary>
        private SB_16_12_A_ViewModel(
            int analogueInputCount,
            int analogueOutputCount,
            int rensaviaInputCount,
            int rensaviaOutputCount,
            int danteModuleCount)
            : base(
                  1,
                  2,
                  1
            )
        {
            // Each assignment expression has the property's interface type, so `as` turns it back
            // into the concrete type for AddChildren. The object was just created with that type,
            // so the cast cannot return null.
            AddChildren(
                  (OperatingLevel = new OperatingLevelViewModel()) as OperatingLevelViewModel,
                  (Ownership = new DeviceOwnershipViewModel()) as DeviceOwnershipViewModel,
                  (Channels = new ChannelsViewModel(analogueInputCount, analogueOutputCount)) as ChannelsViewModel,
                  (RensaviaChannels = new DigitalChannelsViewModel(rensaviaInputCount, rensaviaOutputCount)) as DigitalChannelsViewModel,
                  (DanteModules = new DanteModulesViewModel(danteModuleCount)) as DanteModulesViewModel,
                  RecalibrateAll = new LedSwitchAssignerControlViewModel(),
                  Reset = new LedSwitchAssignerControlViewModel()
            );
        }
        /// <summary>
        /// Converts the zero-based Index into a 1-based specifier; for example, Index 0 gives 1 and
        /// Index 3 gives 4.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        [AssignableComponent("OperatingLevel")]
        public IOperatingLevel OperatingLevel { get; private set; }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        [AssignableComponent("Channels")]
        public IChannelsVm Channels { get; private set; }

        [AssignableComponent("RensaviaChannels")]
        public IRensaviaChannelsVm RensaviaChannels { get; private set; }

        [AssignableComponent("DanteModules")]
        public IDanteModulesVm DanteModules { get; private set; }

        [AssignableControl("RecalibrateAll", "SB_16_12.DeviceA.RecalibrateAll")]
        public LedSwitchAssignerControlViewModel RecalibrateAll { get; private set; }

        [AssignableControl("Reset", "SB_16_12.DeviceA.DeviceReset")]
        public LedSwitchAssignerControlViewModel Reset { get; private set; }

        /// <summary>
        /// Index 1 selects the second module. If that module does not implement
        /// IDanteModuleWithSrcVm, the `as` cast gives null and `?.` makes the property return null
        /// instead of throwing.
        /// </summary>
        public LedSwitchAssignerControlViewModel SrcOnSecondDanteModuleEnabled
        {
            get
            {
                return (DanteModules.Modules[1] as IDanteModuleWithSrcVm)?.SrcEnabled;
            }
        }

        /// <summary>
        /// This display name matches the classification string of the A variant.
        /// </summary>
        protected override string UserFriendlyClassification => "SB 16.12";
    }

    [DeviceClassification("SB 16.12 B", false)]
    public sealed class SB_16_12_B_ClassificationHandler : DanteDeviceClassificationsHandler
    {
        /// <summary>
        /// Builds a fresh B-variant instance on every call.
        /// </summary>
        protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
        {
            return new SB_16_12_B_ViewModel();
        }
    }

    /// <summary>
    /// Only the B variant uses the compensated operating level, ownership and channels. It has no
    /// RENSAVIA, network-module, recalibrate-all or reset controls.
    /// </summary>
    [DeviceClassification("SB 16.12 B", false)]
    [ScopeNamePrefix("NetIoSB1612B.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class SB_16_12_B_ViewModel : SB_16_12_ViewModel, IOwnable, INotifyPropertyChanged, IHasChannels, IHasOperatingLevel
    {
        public SB_16_12_B_ViewModel()
            : this(
                  analogueInputCount: 16
            )
        {
        }

        /// <summary>
        /// Only the analogue input count is passed down, so the compensated channels get no output
        /// count.
        /// </summary>
        private SB_16_12_B_ViewModel(int analogueInputCount)
            : base(
                  1,
                  2,
                  1
            )
        {
            // The same as-cast pattern as the A variant, here with the compensated component
            // types.
            AddChildren(
                (OperatingLevel = new CompensatedOperatingLevelViewModel()) as CompensatedOperatingLevelViewModel,
                (Ownership = new CompensatedDeviceOwnershipViewModel()) as CompensatedDeviceOwnershipViewModel,
                (Channels = new CompensatedChannelsViewModel(analogueInputCount)) as CompensatedChannelsViewModel
            );
        }

        /// <summary>
        /// The same 1-based conversion as the A variant, with Index 0 giving 1.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        [AssignableComponent("OperatingLevel")]
        public IOperatingLevel OperatingLevel { get; private set; }

        [AssignableComponent("Ownership")]
        public IOwnership Ownership { get; private set; }

        [AssignableComponent("Channels")]
        public IChannelsVm Channels { get; private set; }

        /// <summary>
        /// The display name differs from the "SB 16.12 B" classification string, so code matching
        /// on one cannot use the other.
        /// </summary>
        protected override string UserFriendlyClassification => "SB 16.12 (Comp)";
    }
}
