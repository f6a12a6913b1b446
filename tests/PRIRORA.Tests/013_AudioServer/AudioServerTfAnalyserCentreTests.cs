using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The transfer function analyser's IR centre sample (scrambled ComponentResolver, on the analyser block
    /// ResourceDictionary): a scroll button moves the centre by 80 meter values at the current scale, also
    /// before the scale has ever changed.
    /// </summary>
    public class AudioServerTfAnalyserCentreTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void ScrollRightMovesTheCentreBeforeTheScaleHasChanged()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            try
            {
                // The block as its constructor leaves it for the centre function: one sample per meter value.
                var blockType = Server.GetType("AudioServer.ResourceDictionary", true);
                var block = FormatterServices.GetUninitializedObject(blockType);
                Server.GetType("AudioServer.BitmapSettings", true).GetField("cancelList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(block, new object());
                blockType.GetField("irNumSamplesPerMeterValue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(block, 1.0);

                var type = Server.GetType("AudioServer.ComponentResolver", true);
                var centre = Activator.CreateInstance(type, "TfAnalyser.IrMeterCentreSample", AssignerRegularity.PerRackObject,
                    AssignerRegularity.PerRackObject.Min(), 0, block);
                int before = (int)type.GetProperty("CurrentIntValue").GetValue(centre);

                type.GetMethod("ScrollRight", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(centre, null);

                Assert.Equal(before + 80, (int)type.GetProperty("CurrentIntValue").GetValue(centre));
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
