using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Parameters;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The input source control's "Active" functions (DictionaryParameterFunctions, which the section builder adds): one
    /// family-switched forwarder per active parameter, named as the section names its functions.
    /// </summary>
    public class InputSourceActiveFunctionsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void EachActiveParameterGetsAFamilySwitchedForwarder()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                Assembly server = Assembly.Load("LiveAudioServer");
                Type idType = server.GetType("LiveAudioServer.IO.InputSourceControlParameterId", true);
                Type builderType = server.GetType("LiveAudioServer.DictionaryParameterFunctions", true);
                // As 013's input source control names its functions: stem (with any prefix) + the section's name.
                Delegate buildId = Delegate.CreateDelegate(typeof(Func<,,>).MakeGenericType(idType, typeof(string), typeof(FunctionId)),
                    typeof(InputSourceActiveFunctionsTests).GetMethod(nameof(BuildId), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(idType));
                var functions = ((IEnumerable<AssignerFunction>)builderType.GetMethod("CreateFunctions").Invoke(null, new object[] { buildId })).ToArray();

                Assert.Equal(new[] { "ActiveGain A", "ActivePad A", "ActiveHighGainSensitivity A", "ActiveHpfLimiterFudgeToGetItWorking A", "ActiveLivePressHoldHighGainSensitivity A" },
                    functions.Select(f => f.Id.Name));
                Assert.All(functions, f => Assert.IsAssignableFrom<FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>>(f));
                Assert.All(functions, f => Assert.Equal(new FunctionId(f.Id.Name, AssignerRegularity.PerChan, 3, 0), f.Id));
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        private static FunctionId BuildId<TId>(TId id, string prefix) => new FunctionId(prefix + id + " A", AssignerRegularity.PerChan, 3, 0);
    }
}
