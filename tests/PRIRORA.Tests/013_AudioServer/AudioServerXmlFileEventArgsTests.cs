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
    /// The dynamics block's filter frequency knob (XmlFileEventArgs): a linked knob scales by the
    /// ratio of the driving knob's move, as its factor storage and grouping do.
    /// </summary>
    public class AudioServerXmlFileEventArgsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void A_linked_frequency_scales_by_the_drivers_factor()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                Assembly audioServer = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly;
                object parent = FormatterServices.GetUninitializedObject(audioServer.GetType("AudioServer.ViewType", true));
                Type type = audioServer.GetType("AudioServer.XmlFileEventArgs", true);
                var freq = (RealGenericFunction)Activator.CreateInstance(type, Instance, null,
                    new object[] { "XmlFileEventArgsTestsFreq", AssignerRegularity.PerChan, AssignerRegularityHelper.Min(AssignerRegularity.PerChan), 0, parent }, null);
                GenericAssignerFunction knob = freq.GenericAssignerFunction;

                // The driving knob goes from 500 to 1000 Hz: a knob at its default 1000 Hz goes to 2000 Hz, not 1500 Hz.
                var linked = (RealValueEventArgs)knob.GetType().GetMethod("GetLinkedInputValue", Instance).Invoke(knob,
                    new object[] { new RealValueEventArgs(500), new RealValueEventArgs(1000), new RealValueEventArgs(1000), new RealValueEventArgs(1000) });

                Assert.Equal(2000.0, linked.RealValue, 6);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
