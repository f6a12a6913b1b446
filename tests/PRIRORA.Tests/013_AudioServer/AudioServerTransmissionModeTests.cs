using System;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The centre section's transmission mode store: the console's leader resolver hands a new
    /// mode on to the resolvers that follow it.
    /// </summary>
    public class AudioServerTransmissionModeTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static readonly Assembly s_audioServer = typeof(MementoFamilyId).Assembly;

        private static object New(string typeName, params object[] args) =>
            Activator.CreateInstance(s_audioServer.GetType("AudioServer." + typeName, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

        private static TransmissionMode Mode(object resolver) => (TransmissionMode)resolver.GetType().GetProperty("OpenMemory").GetValue(resolver);

        [Fact]
        public void ALeadersNewModeReachesItsFollowers()
        {
            _ = s_assigner.Value;
            var store = New("ActivatorConverter");
            var leader = store.GetType().GetMethod("AddCommand").Invoke(store, new object[] { AssignerRegularity.PerConsole, 0 });
            Assert.NotNull(leader);
            var follower = New("IconResolver", AssignerRegularity.PerStudioMonitor, 2, leader);
            Assert.Equal(TransmissionMode.Off, Mode(leader));

            var function = (GenericFunction)leader.GetType().GetField("firstSyncObject", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(leader);
            function.SetValue(EnumValueEventArgs<TransmissionMode>.GetEnumValueEventArgs(TransmissionMode.OnAir));

            Assert.Equal(TransmissionMode.OnAir, Mode(leader));
            Assert.Equal(TransmissionMode.OnAir, Mode(follower));
        }
    }
}
