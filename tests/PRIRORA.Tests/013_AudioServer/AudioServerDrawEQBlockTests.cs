using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The draw EQ block (DrawEQBlock): the first node drawn gets anchor nodes at 0 dB three bands below and
    /// above it, and the anchors' own gain selectors are brought to 0 dB with them.
    /// </summary>
    public class AudioServerDrawEQBlockTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theViewer = typeof(SystemSettingsViewer).GetField("sm_TheSettingsViewer", BindingFlags.NonPublic | BindingFlags.Static);
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void The_first_node_sets_its_anchors_selectors_to_0_dB_and_keeps_its_own()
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
                    new SampleRateSettingViewer(new NetworkFunctionId("DrawEQBlockTestsRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)));
                s_theViewer.SetValue(null, viewer);

                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.DrawEQBlock", true);
                var block = Activator.CreateInstance(type, Instance, null,
                    new object[] { AssignerRegularity.PerChan, AssignerRegularityHelper.Min(AssignerRegularity.PerChan), AutoSection.FxParams, LedColourType.Cyan }, null);
                var selectors = (Array)type.GetField("bandGainSelectors", Instance).GetValue(block);
                var lower = (RealGenericFunction)selectors.GetValue(2);
                var node = (RealGenericFunction)selectors.GetValue(5);
                var higher = (RealGenericFunction)selectors.GetValue(8);
                // With no node yet, the selectors three bands either side of band 5 show a gain of the curve.
                lower.SetValue(new RealValueEventArgs(3));
                higher.SetValue(new RealValueEventArgs(-4));
                node.SetValue(new RealValueEventArgs(6));

                type.GetMethod("TestVector").Invoke(block, new object[] { 5, new RealValueEventArgs(6) });

                Assert.Equal(0.0, lower.CurrentRealValue.RealValue);
                Assert.Equal(0.0, higher.CurrentRealValue.RealValue);
                Assert.Equal(6.0, node.CurrentRealValue.RealValue);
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
