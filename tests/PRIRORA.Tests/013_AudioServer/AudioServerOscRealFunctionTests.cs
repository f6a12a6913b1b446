using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl;
using PRIRORA.PriroraRugOsc.Core;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The OSC table's real function (013's SymbolStream): a value the device sends follows into
    /// the function, as a double or as the float32 its parameter settings declare.
    /// </summary>
    public class AudioServerOscRealFunctionTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static int s_next;

        private static readonly Assembly s_audioServer = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        [Fact]
        public void AReceivedDoubleOrFloatValueSetsTheFunction()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            // A table with no OSC device: the function sends nothing back.
            var table = FormatterServices.GetUninitializedObject(s_audioServer.GetType("AudioServer.DockingPaneDesigner", true));
            var id = new FunctionId("AudioServerTests.OscReal." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            var function = Activator.CreateInstance(s_audioServer.GetType("AudioServer.SymbolStream", true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { id, new[] { "Osc" }, table }, null);

            ((ISendsAndReceivesOscMessages)function).HandleOscMessage(new OscMessage("/real", 25.5));
            Assert.Equal(25.5, ((RealGenericFunction)function).CurrentRealValue.RealValue);

            ((ISendsAndReceivesOscMessages)function).HandleOscMessage(new OscMessage("/real", 42f));
            Assert.Equal(42.0, ((RealGenericFunction)function).CurrentRealValue.RealValue);
        }
    }
}
