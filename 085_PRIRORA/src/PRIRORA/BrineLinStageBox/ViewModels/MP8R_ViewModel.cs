/*
 * Represents an MP8R device as a view model with eight input channels. They are registered as a
 * child and exposed as the assignable component "Channels", under the "NetIoBrineLinMP8R." scope
 * prefix with one scope per remote IO device.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.BrineLinStageBox.ViewModels
{
    [DeviceClassification("MP8R", false)]
    [ScopeNamePrefix("NetIoBrineLinMP8R.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class MP8R_ViewModel : DanteDeviceViewModel, IHasChannels
    {
        readonly IChannelsVm channels;

        public MP8R_ViewModel()
        {
            AddChildren(new ViewModel[]
            {
                (channels = new ChannelsViewModel(8)) as ChannelsViewModel
            });
        }

        /// <summary>
        /// Regular is Index plus one, so an Index of 0 gives 1.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        [AssignableComponent("Channels")]
        public IChannelsVm Channels => channels;
    }
}
