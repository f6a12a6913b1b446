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
    /// The dynamics block (AssistantStream, built as ViewType): while compressor auto make-up drives the make-up
    /// knob, the knob takes no input, so a turn cannot change the value that shows once auto make-up is off.
    /// </summary>
    public class AudioServerDynamicsMakeUpTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static object Switch(Type type, string typeName, bool on)
        {
            var function = FormatterServices.GetUninitializedObject(type.Assembly.GetType(typeName, true));
            typeof(GenericFunction).GetField("currentValue", Instance).SetValue(function, BoolValueEventArgs.GetBoolValueEventArgs(on));
            return function;
        }

        [Fact]
        public void With_auto_make_up_on_the_compressor_make_up_knob_takes_no_input()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.ViewType", true);
                var block = FormatterServices.GetUninitializedObject(type);
                // Compressor auto make-up on, limiter mode and de-esser off.
                type.BaseType.GetField("nextNode", Instance).SetValue(block, Switch(type, "AudioServer.StoreSite", true));
                type.BaseType.GetField("managerHandle", Instance).SetValue(block, Switch(type, "AudioServer.BuilderFactory", false));
                type.BaseType.GetField("logMap", Instance).SetValue(block, Switch(type, "AudioServer.CommandSerializer", false));
                var makeUp = (GenericFunction)Activator.CreateInstance(type.Assembly.GetType("AudioServer.WindowTree", true),
                    "DynamicsMakeUpTestsCompMakeUp", AssignerRegularity.PerChan, 1, 0, block);
                type.BaseType.GetField("childId", Instance).SetValue(block, makeUp);

                type.BaseType.GetMethod("EditDirectory", Instance).Invoke(block, null);

                Assert.Equal(InputValidity.InputInvalid, typeof(AssignerFunction).GetField("inputValidity", Instance).GetValue(makeUp.GenericAssignerFunction));
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
