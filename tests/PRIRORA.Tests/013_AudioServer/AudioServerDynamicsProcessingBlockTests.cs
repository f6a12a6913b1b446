using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The compressor block (DynamicsProcessingBlock): while auto make-up gain is on, the computed gain
    /// replaces the make-up knob, so the knob is grayed out; with auto make-up off, the knob is usable again
    /// and its gain is the one written.
    /// </summary>
    public class AudioServerDynamicsProcessingBlockTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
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

        /// <summary>
        /// The block with only what its make-up gain methods read: the make-up knob, the auto make-up switch,
        /// the threshold and ratio the auto gain is computed from, and the DSP compressor it writes to.
        /// </summary>
        private static object Block(CompProcess process, out GenericFunction makeup, out RealGenericFunction ratio, out BoolGenericFunction auto)
        {
            Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.DynamicsProcessingBlock", true);
            var block = FormatterServices.GetUninitializedObject(type);
            Type bitmapSettings = type;
            while (bitmapSettings.GetField("cancelList", Instance) == null)
                bitmapSettings = bitmapSettings.BaseType;
            bitmapSettings.GetField("cancelList", Instance).SetValue(block, new object());
            bitmapSettings.GetField("messageList", Instance).SetValue(block, process);
            object Make(string field, string className, string name)
            {
                var function = Activator.CreateInstance(type.Assembly.GetType("AudioServer." + className, true), Instance, null,
                    new object[] { name, AssignerRegularity.PerChan, AssignerRegularityHelper.Min(AssignerRegularity.PerChan), 0, block }, null);
                type.GetField(field, Instance).SetValue(block, function);
                return function;
            }
            makeup = (GenericFunction)Make("compMakeupGain", "DynCompMakeupGain", "DynamicsBlockTestsMakeupGain");
            Make("compThreshold", "DynCompThreshold", "DynamicsBlockTestsThreshold");
            ratio = (RealGenericFunction)Make("compRatio", "DynCompRatio", "DynamicsBlockTestsRatio");
            auto = (BoolGenericFunction)Make("compAutoMakeupGain", "DynCompAutoMakeupGain", "DynamicsBlockTestsAutoMakeupGain");
            return block;
        }

        private static void OnFreshAssigner(Action test)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                test();
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void The_make_up_knob_is_grayed_out_only_while_auto_make_up_gain_is_on()
        {
            OnFreshAssigner(() =>
            {
                var block = Block(null, out var makeup, out _, out var auto);
                var manage = block.GetType().GetMethod("ManageAutoMakeupGain");
                var inputValid = typeof(AssignerFunction).GetProperty("InputValid", Instance);

                auto.SetValue(BoolValueEventArgs.True);
                manage.Invoke(block, null);
                Assert.Equal(InputValidity.InputInvalid, inputValid.GetValue(makeup.GenericAssignerFunction));

                auto.SetValue(BoolValueEventArgs.False);
                manage.Invoke(block, null);
                Assert.Equal(InputValidity.InputValid, inputValid.GetValue(makeup.GenericAssignerFunction));
            });
        }

        [Fact]
        public void Switching_auto_make_up_gain_off_writes_the_knobs_make_up_gain_again()
        {
            OnFreshAssigner(() =>
            {
                var process = new CompProcess(new NoConnections(), 0);
                var gain = typeof(CompProcess).GetField("m_gain", Instance);
                Block(process, out var makeup, out var ratio, out var auto);
                // Threshold -32 dB and ratio 4 give an auto gain of (-32 + 18) * (1/4 - 1) = 10.5 dB; the knob is at 0 dB.
                ratio.SetValue(new RealValueEventArgs(4));

                auto.SetValue(BoolValueEventArgs.True);
                Assert.Equal(ProcessingBlockUtils.DBToGain(10.5), (double)gain.GetValue(process), 9);

                auto.SetValue(BoolValueEventArgs.False);
                Assert.Equal(1.0, (double)gain.GetValue(process), 9);
            });
        }
    }
}
