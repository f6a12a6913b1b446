using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The odd/even pair format block (014): every block of a regularity shares the one format manager, even when two
    /// blocks run their creation callbacks at once.
    /// </summary>
    [Collection("Console")]
    public class OddEvenPairPathFormatProcessingBlockTests
    {
        private static readonly FieldInfo s_pathBuilder = typeof(PathBuilder).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestPathBuilder : PathBuilder
        {
            public TestPathBuilder(IStoresPaths store) { RegisterPathStore(store); }
        }

        /// <summary>
        /// A store with no paths that holds the first thread to look a path up until the other block is done (or a
        /// second has passed).
        /// </summary>
        internal sealed class HoldingStore : IStoresPaths
        {
            public Thread HeldThread;
            public readonly ManualResetEventSlim Entered = new ManualResetEventSlim();
            public readonly ManualResetEventSlim OtherDone = new ManualResetEventSlim();

            public Path FindPath(AssignerRegularity regularity, int regular)
            {
                if (Thread.CurrentThread == HeldThread && !Entered.IsSet)
                {
                    Entered.Set();
                    OtherDone.Wait(1000);
                }
                return null;
            }
        }

        /// <summary>
        /// Runs the creation callback of two blocks, the second while the first is building its manager; gives what
        /// each threw.
        /// </summary>
        internal static Exception[] RunTogether(HoldingStore store, Action first, Action second)
        {
            var thrown = new Exception[2];
            Action<int, Action> guarded = (i, a) => { try { a(); } catch (Exception e) { thrown[i] = e is TargetInvocationException ? e.InnerException : e; } };
            var firstThread = new Thread(() => guarded(0, first));
            store.HeldThread = firstThread;
            firstThread.Start();
            Assert.True(store.Entered.Wait(5000), "" + thrown[0]);
            var secondThread = new Thread(() => { guarded(1, second); store.OtherDone.Set(); });
            secondThread.Start();
            Assert.True(firstThread.Join(5000));
            Assert.True(secondThread.Join(5000));
            return thrown;
        }

        [Fact]
        public void TwoBlocksCreatedAtOnceShareOneManager()
        {
            // The regularity's regulars come from the ranges file, which needs the platform.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            const AssignerRegularity regularity = AssignerRegularity.PerLocalAutomatedSurface;
            var type = typeof(OddEvenPairPathFormatProcessingBlock);
            var onCreated = type.GetMethod("OnRegularityCreated", BindingFlags.NonPublic | BindingFlags.Instance);
            var manager = type.GetField("formatManager", BindingFlags.NonPublic | BindingFlags.Instance);
            var managers = (IDictionary)type.GetField("formatManagers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var registered = s_pathBuilder.GetValue(null);
            s_pathBuilder.SetValue(null, null);
            try
            {
                var store = new HoldingStore();
                new TestPathBuilder(store);
                var first = FormatterServices.GetUninitializedObject(typeof(SwitchedFormatOddEvenPairPathFormatProcessingBlock));
                var second = FormatterServices.GetUninitializedObject(typeof(SwitchedFormatOddEvenPairPathFormatProcessingBlock));

                var thrown = RunTogether(store,
                    () => onCreated.Invoke(first, new object[] { regularity }),
                    () => onCreated.Invoke(second, new object[] { regularity }));

                Assert.Null(thrown[0]);
                Assert.Null(thrown[1]);
                Assert.NotNull(manager.GetValue(first));
                Assert.Same(manager.GetValue(first), manager.GetValue(second));
            }
            finally
            {
                lock (managers)
                {
                    managers.Remove(regularity);
                }
                s_pathBuilder.SetValue(null, registered);
            }
        }
    }
}
