using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The compressor block (DynamicsProcessingBlock): while auto make-up gain is on, the computed gain
    /// replaces the make-up knob, so the knob is grayed out; with auto make-up off, the knob is usable again.
    /// </summary>
    public class AudioServerDynamicsProcessingBlockTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void The_make_up_knob_is_grayed_out_only_while_auto_make_up_gain_is_on()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // The block with only what its make-up gain methods read: the make-up knob, the auto make-up
                // switch, and the threshold and ratio the auto gain is computed from.
                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.DynamicsProcessingBlock", true);
                var block = FormatterServices.GetUninitializedObject(type);
                Type bitmapSettings = type;
                while (bitmapSettings.GetField("cancelList", Instance) == null)
                    bitmapSettings = bitmapSettings.BaseType;
                bitmapSettings.GetField("cancelList", Instance).SetValue(block, new object());
                object Make(string field, string className, string name)
                {
                    var function = Activator.CreateInstance(type.Assembly.GetType("AudioServer." + className, true), Instance, null,
                        new object[] { name, AssignerRegularity.PerChan, AssignerRegularityHelper.Min(AssignerRegularity.PerChan), 0, block }, null);
                    type.GetField(field, Instance).SetValue(block, function);
                    return function;
                }
                var makeup = (GenericFunction)Make("compMakeupGain", "DynCompMakeupGain", "DynamicsBlockTestsMakeupGain");
                Make("compThreshold", "DynCompThreshold", "DynamicsBlockTestsThreshold");
                Make("compRatio", "DynCompRatio", "DynamicsBlockTestsRatio");
                var auto = (BoolGenericFunction)Make("compAutoMakeupGain", "DynCompAutoMakeupGain", "DynamicsBlockTestsAutoMakeupGain");
                var inputValid = typeof(AssignerFunction).GetProperty("InputValid", Instance);

                auto.SetValue(BoolValueEventArgs.True);
                type.GetMethod("ManageAutoMakeupGain").Invoke(block, null);
                Assert.Equal(InputValidity.InputInvalid, inputValid.GetValue(makeup.GenericAssignerFunction));

                auto.SetValue(BoolValueEventArgs.False);
                type.GetMethod("ManageAutoMakeupGain").Invoke(block, null);
                Assert.Equal(InputValidity.InputValid, inputValid.GetValue(makeup.GenericAssignerFunction));
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
