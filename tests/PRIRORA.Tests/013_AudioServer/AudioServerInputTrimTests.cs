using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// 013's input trim function (`IconInfo`): a trim change tells the input it trims,
    /// which recomputes its block's gains.
    /// </summary>
    public class AudioServerInputTrimTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The block the input belongs to (the input block itself is not in the build).</summary>
        private sealed class TestBlock : ProcessingBlock
        {
            public TestBlock() : base(AssignerRegularity.PerChan, 0, AutoSection.NotSet) { }
        }

        /// <summary>The trimmed input, behind the part's internal interface `TextFileToken`.</summary>
        private sealed class TrimmedInput : RealProxy
        {
            private readonly ProcessingBlock block;
            public int Recomputed;
            public TrimmedInput(ProcessingBlock block) : base(Server.GetType("AudioServer.TextFileToken", true)) { this.block = block; }
            public object Proxy => GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                if (call.MethodName == "ReduceForm")
                    Recomputed++;
                else if (call.MethodName == "get_EnableDockingPane")
                    result = block;
                else
                    throw new NotSupportedException(call.MethodName);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private static void OnFreshAssigner(Action body)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            try
            {
                body();
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void ATrimChangeMakesItsInputRecomputeItsGains()
        {
            OnFreshAssigner(() =>
            {
                var input = new TrimmedInput(new TestBlock());
                var trim = (RealGenericFunction)Activator.CreateInstance(Server.GetType("AudioServer.IconInfo", true),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { "Trim A", AssignerRegularity.PerChan, 0, 0, new RealValueEventArgs(0), input.Proxy, -60.0, 60.0, 0.2, null }, null);
                int before = input.Recomputed;

                trim.SetValue(new RealValueEventArgs(6));

                Assert.Equal(6, trim.CurrentRealValue.RealValue);
                Assert.True(input.Recomputed > before);
            });
        }
    }
}
