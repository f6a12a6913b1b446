/*
 * Models the A variant of the SB 32.24 device for the assigner, under the NetIoSB3224A. scope
 * prefix and numbered per remote device. The public constructor fixes the hardware counts. The
 * private constructor builds the operating level, ownership, channel switch, channel, digital
 * channel and network audio module components plus the recalibrate and reset switches. Each typed
 * object is stored in an interface property and added to the container.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_32_24.ViewModels
{
    [ScopeNamePrefix("NetIoSB3224A.")]
    [DeviceClassification("SB 32.24", false)]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class SB_32_24_A_ViewModel : SB_32_24_ViewModel, IOwnable, IHasChannels, IHasRensaviaChannels, IHasChannelSwitches,
        IHasOperatingLevel, IHasDanteModules, IHasSrcOnSecondDanteModule,
        IHasRecalibrateAll, IResettable
    {
        /// <summary>
        /// Hardware counts for the A variant: 32 analogue inputs, 16 RENSAVIA inputs, 8 ADCs, 8 PSU
        /// alarms, 2 network audio modules and 4 main outputs.
        /// </summary>
        public SB_32_24_A_ViewModel() : this(32, 16, 8, 8, 2, 4)
        {
        }

        /// <summary>
        /// The base(2, 2, 1) call gives 2 fans, 2 PSUs and 1 temperature sensor, built before this
        /// body runs, so those children come ahead of the ones added here.
        /// </summary>
        SB_32_24_A_ViewModel(int numAnalogueInputs, int numRensaviaInputs, int numAdcs,
            int numPsuAlarms, int numDanteModules, int numMainOuts) : base(2, 2, 1)
        {
            // ChannelSwitches is created before RensaviaChannels because the digital channels take it
            // as a constructor argument; reordering would pass null.
            AddChildren(new ViewModel[]
            {
                (OperatingLevel = new OperatingLevelViewModel()) as OperatingLevelViewModel,
                (Ownership = new DeviceOwnershipViewModel()) as DeviceOwnershipViewModel,
                (ChannelSwitches = new ChannelSwitchesViewModel(numMainOuts)) as ChannelSwitchesViewModel,
                ChannelSwitchesEnabled = new LedAssignerControlViewModel(),
                (Channels = new ChannelsViewModel(numAnalogueInputs, numRensaviaInputs)) as ChannelsViewModel,
                (RensaviaChannels = new DigitalChannelsViewModel(numAdcs, numPsuAlarms, ChannelSwitches)) as DigitalChannelsViewModel,
                (DanteModules = new DanteModulesViewModel(numDanteModules)) as DanteModulesViewModel,
                RecalibrateAll = new LedSwitchAssignerControlViewModel(),
                Reset = new LedSwitchAssignerControlViewModel()
            });
        }

        /// <summary>
        /// Shifts Index up by one, so a device at Index 0 gets regular number 1 in its scope name.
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

        [AssignableComponent("ChannelSwitches")]
        public IChannelSwitchesVm ChannelSwitches { get; private set; }

        [AssignableControl("ChannelSwitchesEnabled", "SB_32_24.DeviceA.ChannelSwitchesEnabled")]
        public LedAssignerControlViewModel ChannelSwitchesEnabled { get; private set; }

        [AssignableComponent("DanteModules")]
        public IDanteModulesVm DanteModules { get; private set; }

        [AssignableControl("RecalibrateAll", "SB_32_24.DeviceA.RecalibrateAll")]
        public LedSwitchAssignerControlViewModel RecalibrateAll { get; private set; }

        [AssignableControl("Reset", "SB_32_24.DeviceA.DeviceReset")]
        public LedSwitchAssignerControlViewModel Reset { get; private set; }

        /// <summary>
        /// Reads only the second module, index 1, matching the two modules the public constructor
        /// asks for; if that module lacks SRC support, the ?. yields null instead of throwing.
        /// </summary>
        public LedSwitchAssignerControlViewModel SrcOnSecondDanteModuleEnabled =>
            (DanteModules.Modules[1] as IDanteModuleWithSrcVm)?.SrcEnabled;

        /// <summary>
        /// The display name matches the classification string, unlike the B variant.
        /// </summary>
        protected override string UserFriendlyClassification => "SB 32.24";
    }
}
