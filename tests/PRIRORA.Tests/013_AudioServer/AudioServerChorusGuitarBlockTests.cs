using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The guitar chorus block (ResourceStream): its mod rate knob is in Hz, and the DSP takes the LFO
    /// step per sample, so the rate is divided by the console's sample rate.
    /// </summary>
    public class AudioServerChorusGuitarBlockTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theViewer = typeof(SystemSettingsViewer).GetField("sm_TheSettingsViewer", BindingFlags.NonPublic | BindingFlags.Static);
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NoConnections : ISendsToConnections
        {
            public void SendMessage(TxMessage txMessage, bool overridePublished = false)
            {
            }
        }

        [Fact]
        public void The_mod_rate_in_Hz_is_written_as_the_per_sample_LFO_step()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object viewerBefore = s_theViewer.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // The settings viewer with only the sample rate, at its default of 48000.
                var viewer = (SystemSettingsViewer)FormatterServices.GetUninitializedObject(typeof(SystemSettingsViewer));
                typeof(SystemSettingsViewer).GetField("m_DanteSampleRateSettingViewer", Instance).SetValue(viewer,
                    new SampleRateSettingViewer(new NetworkFunctionId("ChorusGuitarBlockTestsRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)));
                s_theViewer.SetValue(null, viewer);

                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.ResourceStream", true);
                var block = FormatterServices.GetUninitializedObject(type);
                type.BaseType.GetField("cancelList", Instance).SetValue(block, new object());
                var process = new ChorusGuitarProcess(new NoConnections(), 0);
                type.BaseType.GetField("messageList", Instance).SetValue(block, process);
                // The mod rate knob at 2.4 Hz.
                var rate = FormatterServices.GetUninitializedObject(type.Assembly.GetType("AudioServer.AddinLayout", true));
                typeof(GenericFunction).GetField("currentValue", Instance).SetValue(rate, new RealValueEventArgs(2.4));
                type.GetField("filterToken", Instance).SetValue(block, rate);

                type.GetMethod("AttachToolbox").Invoke(block, null);

                Assert.Equal(2.4 / 48000, (double)typeof(ChorusGuitarProcess).GetField("lfoDelta", Instance).GetValue(process), 12);
            }
            finally
            {
                s_theViewer.SetValue(null, viewerBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
