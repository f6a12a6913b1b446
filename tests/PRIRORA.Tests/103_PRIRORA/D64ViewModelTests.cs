using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.D64.ViewModels;
using PRIRORA.MixedFormatStageBox.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.D64.ViewModels
{
    /// <summary>
    /// The D64, whose handler the Dante I/O setup registers. Its temperature sensor holds a real-valued control
    /// (WPF), so the device is not constructed under Mono: the tests take it bare, as the handler's
    /// classification names it, and give it the digital channels and sample rate control its constructor makes.
    /// </summary>
    public class D64ViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheD64OfItsHandlersClassificationIsScopedAtTheRemoteDeviceByItsIndex()
        {
            var box = (D64_ViewModel)FormatterServices.GetUninitializedObject(typeof(D64_ViewModel));

            var scope = box.GenerateScope();

            Assert.Equal(typeof(D64_ClassificationHandler).GetCustomAttribute<DeviceClassificationAttribute>().Classification, box.Classification);
            Assert.Equal("D64", box.DeviceType);
            Assert.Equal(AssignerRegularity.PerRemoteIODevice, scope.Regularity);
            Assert.Equal(box.Index + 1, scope.Regular);
            Assert.Equal("NetIoD64.", scope.NamePrefix);
        }

        [Fact]
        public void At96kHzOnlyTheFirstHalfOfItsDigitalPairsStayEnabledAndBackAt48kHzAllAre()
        {
            var box = (D64_ViewModel)FormatterServices.GetUninitializedObject(typeof(D64_ViewModel));
            var channels = new DigitalChannelsViewModel(64, 64);
            var rate = new SampleRateAssignerControlViewModel();
            typeof(D64_ViewModel).GetField("_rensaviaChannels", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(box, channels);
            typeof(DanteDeviceViewModel).GetField("<SampleRate>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(box, rate);
            rate.ValueChanged += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), box, "FormatActivatorAndAddCommand");
            lock (typeof(TheAssigner))
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            EventEnumAssignerFunction<SampleRate> function = null;
            function = new EventEnumAssignerFunction<SampleRate>("D64.Test.SampleRate." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 0, SampleRate.Rate48000, requested => function.SendEnumValueToDisplays(requested));
            rate.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "D64.Test." + Guid.NewGuid() + "." }, "SampleRate");
            TheAssigner.TheAssigner.AssignById(rate.ControlId, function.Id);
            var inputs = channels.RensaviaInputPairs.Cast<DigitalInputChannelPairViewModel>().ToList();
            var outputs = channels.RensaviaOutputPairs.Cast<DigitalOutputChannelPairViewModel>().ToList();

            rate.RequestSetInServer(SampleRate.Rate96000);
            Assert.Equal(Enumerable.Range(1, 32).Select(i => i <= 16), inputs.Select(pair => pair.Enabled));
            Assert.Equal(Enumerable.Range(1, 32).Select(i => i <= 16), outputs.Select(pair => pair.Enabled));

            rate.RequestSetInServer(SampleRate.Rate48000);
            Assert.All(inputs, pair => Assert.True(pair.Enabled));
            Assert.All(outputs, pair => Assert.True(pair.Enabled));
        }
    }
}
