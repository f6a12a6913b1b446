using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's in-regulars function: the displays are sent the regulars switched in,
    /// with the target regularity, and the shared empty list once none is left.
    /// </summary>
    [Collection("Console")]
    public class InRegularsFunctionTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheDisplaysFollowTheRegularsSwitchedInAndOut()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                // A fresh assigner, so the controls made here do not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                const string name = "AudioServerTests.InRegulars";
                var function = new InRegularsFunction(name, AssignerRegularity.PerConsole, 0, 0, AssignerRegularity.PerAux);
                var output = new CachedEventAssignerControl("AudioServerTests.InRegularsOutput", AssignerRegularity.PerConsole, 0, 0);
                Assigner.TheAssigner.AssignByName(output, name, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

                function.SetRegular(3, true);
                function.SetRegular(1, true);
                var sent = Assert.IsType<RegularityIntListValueEventArgs>(output.LastDisplayEventArgs);
                Assert.Equal(AssignerRegularity.PerAux, sent.RepresentedRegularityValue);
                Assert.Equal(new[] { 1, 3 }, System.Linq.Enumerable.OrderBy(sent.IntListValue, r => r));

                function.SetRegular(3, false);
                function.SetRegular(1, false);
                var empty = Assert.IsType<IntListValueEventArgs>(output.LastDisplayEventArgs);
                Assert.Empty(empty.IntListValue);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
