/*
 * Models the compensated B variant under the NetIoSB3224B. prefix. It has the same 2 fans, 2 PSUs
 * and 1 sensor as the A variant. Beyond those, it has only operating level, ownership and 32
 * analogue channels, each built from its compensated view model type.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_32_24.ViewModels
{
    [DeviceClassification("SB 32.24 B", false)]
    [ScopeNamePrefix("NetIoSB3224B.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class SB_32_24_B_ViewModel : SB_32_24_ViewModel, IOwnable, IHasChannels, IHasOperatingLevel
    {
        public SB_32_24_B_ViewModel() : this(32)
        {
        }

        SB_32_24_B_ViewModel(int numAnalogueInputs) : base(2, 2, 1)
        {
            AddChildren(new ViewModel[]
            {
                (OperatingLevel = new CompensatedOperatingLevelViewModel()) as CompensatedOperatingLevelViewModel, (Ownership = new CompensatedDeviceOwnershipViewModel()) as CompensatedDeviceOwnershipViewModel,
                (Channels = new CompensatedChannelsViewModel(numAnalogueInputs)) as CompensatedChannelsViewModel
            });
        }

        /// <summary>
        /// As in the A variant, Index 0 gives regular number 1.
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
        /// The display name differs from the classification string "SB 32.24 B".
        /// </summary>
        protected override string UserFriendlyClassification => "SB 32.24 (Comp)";
    }
}
