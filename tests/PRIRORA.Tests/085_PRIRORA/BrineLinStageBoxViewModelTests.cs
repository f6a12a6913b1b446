using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.BrineLinStageBox.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;

namespace PRIRORA.Tests.BrineLinStageBox.ViewModels
{
    /// <summary>
    /// The MP8R stage box that its classification handler builds. Its channels hold real-valued controls (WPF), so
    /// a box or channel is not constructed under Mono: the tests read what the loader scopes the bare box by.
    /// </summary>
    public class BrineLinStageBoxViewModelTests
    {
        [Fact]
        public void TheHandlersMp8rIsScopedAtTheRemoteDeviceByItsIndex()
        {
            var box = (MP8R_ViewModel)FormatterServices.GetUninitializedObject(typeof(MP8R_ViewModel));

            var scope = box.GenerateScope();

            Assert.Equal(typeof(MP8R_ClassificationHandler).GetCustomAttribute<DeviceClassificationAttribute>().Classification, box.Classification);
            Assert.Equal(AssignerRegularity.PerRemoteIODevice, scope.Regularity);
            Assert.Equal(box.Index + 1, scope.Regular);
            Assert.Equal("NetIoBrineLinMP8R.", scope.NamePrefix);
        }

        [Fact]
        public void WithNoChannelsSelectingTheFirstSelectsNone()
        {
            var channels = new ChannelsViewModel();

            channels.SetSelectedChannel(true, true, false);

            Assert.Empty(channels.Inputs);
            Assert.Null(channels.SelectedInputChannel);
            Assert.Null(channels.SelectedOutputChannel);
        }
    }
}
