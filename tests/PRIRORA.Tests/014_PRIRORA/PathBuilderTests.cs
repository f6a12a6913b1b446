using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The path builder (014): a callback registered for a regularity runs once the regularity is created.
    /// </summary>
    [Collection("Console")]
    public class PathBuilderTests
    {
        private static readonly FieldInfo s_pathBuilder = typeof(PathBuilder).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_lock = typeof(PathBuilder).GetField("m_callbackAccessLock", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo s_created = typeof(PathBuilder).GetField("m_createdRegularities", BindingFlags.NonPublic | BindingFlags.Instance);

        private sealed class TestPathBuilder : PathBuilder
        {
            public void RegularityCreated(AssignerRegularity regularity) => CallRegularityCreatedCallbacks(regularity);
        }

        /// <summary>Calls the action when the set is first asked about the regularity.</summary>
        private sealed class HookComparer : IEqualityComparer<AssignerRegularity>
        {
            public Action OnAsked;
            public bool Equals(AssignerRegularity x, AssignerRegularity y) => x == y;
            public int GetHashCode(AssignerRegularity obj)
            {
                var hook = Interlocked.Exchange(ref OnAsked, null);
                hook?.Invoke();
                return (int)obj;
            }
        }

        [Fact]
        public void ACallbackRegisteredWhileTheRegularityIsCreatedStillRuns()
        {
            const AssignerRegularity regularity = AssignerRegularity.PerChan;
            var registered = s_pathBuilder.GetValue(null);
            s_pathBuilder.SetValue(null, null);
            try
            {
                var builder = new TestPathBuilder();
                var comparer = new HookComparer();
                s_created.SetValue(builder, new HashSet<AssignerRegularity>(comparer) { AssignerRegularity.PerAux });
                var ownLock = s_lock.GetValue(builder);
                var heldLock = new object();
                int runs = 0;
                // Once the registering thread has looked the regularity up, the builder's lock is one that this
                // thread holds, so a registration that takes the lock again waits here.
                comparer.OnAsked = () => s_lock.SetValue(builder, heldLock);
                Monitor.Enter(heldLock);
                var registering = new Thread(() => builder.CallWhenRegularityCreated(regularity, r => Interlocked.Increment(ref runs)));
                try
                {
                    registering.Start();
                    while (!registering.Join(10) && (registering.ThreadState & ThreadState.WaitSleepJoin) == 0)
                    {
                    }
                    // The regularity is created in between.
                    s_lock.SetValue(builder, ownLock);
                    builder.RegularityCreated(regularity);
                }
                finally
                {
                    Monitor.Exit(heldLock);
                }
                Assert.True(registering.Join(5000));

                Assert.Equal(1, runs);
            }
            finally
            {
                s_pathBuilder.SetValue(null, registered);
            }
        }
    }
}
