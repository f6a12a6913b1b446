using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The consecutive format block (014): every block of a regularity shares the one path format manager and the one
    /// regularity format manager, even when two blocks run their creation callbacks at once.
    /// </summary>
    [Collection("Console")]
    public class ConsecutiveBlockPathFormatProcessingBlockTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static readonly FieldInfo s_pathBuilder = typeof(PathBuilder).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_storageProvider = typeof(MementoFileStorageGenericStorage).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestStorageProvider : IMementoFileStorageProvider
        {
            public MementoFileStorage GetMementoFileStorage(FileStorageFileId fileId, FileStorageCategory category) => new MementoFileStorage(fileId, category);
        }

        private sealed class TestPathBuilder : PathBuilder
        {
            public TestPathBuilder(IStoresPaths store) { RegisterPathStore(store); }
        }

        [Fact]
        public void TwoBlocksCreatedAtOnceShareOneManager()
        {
            Assert.NotNull(s_assigner.Value);
            EarlyStaticConstruction.ConstructThem();
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            const AssignerRegularity regularity = AssignerRegularity.PerRemoteAutomatedSurface;
            var type = typeof(ConsecutiveBlockPathFormatProcessingBlock);
            var build = type.GetMethod("FindOrBuildFormatManagers", BindingFlags.NonPublic | BindingFlags.Instance);
            var manager = type.GetField("m_pathFormatManager", BindingFlags.NonPublic | BindingFlags.Instance);
            var pathManagers = (IDictionary)type.GetField("s_consecutiveBlockPathFormatManagers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var regularityManagers = (IDictionary)type.GetField("s_consecutiveBlockRegularityFormatManagers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var registered = s_pathBuilder.GetValue(null);
            var provider = s_storageProvider.GetValue(null);
            s_storageProvider.SetValue(null, provider ?? new TestStorageProvider());
            s_pathBuilder.SetValue(null, null);
            try
            {
                var store = new OddEvenPairPathFormatProcessingBlockTests.HoldingStore();
                new TestPathBuilder(store);
                var first = (ConsecutiveBlockPathFormatProcessingBlock)FormatterServices.GetUninitializedObject(typeof(SwitchedFormatConsecutiveBlockPathFormatProcessingBlock));
                var second = (ConsecutiveBlockPathFormatProcessingBlock)FormatterServices.GetUninitializedObject(typeof(SwitchedFormatConsecutiveBlockPathFormatProcessingBlock));
                var arguments = new object[] { regularity, false, true, false };

                var thrown = OddEvenPairPathFormatProcessingBlockTests.RunTogether(store,
                    () => build.Invoke(first, arguments),
                    () => build.Invoke(second, arguments));

                Assert.Null(thrown[0]);
                Assert.Null(thrown[1]);
                Assert.NotNull(manager.GetValue(first));
                Assert.Same(manager.GetValue(first), manager.GetValue(second));
                Assert.Same(regularityManagers[regularity], type.GetProperty("RegularityFormatManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(first));
            }
            finally
            {
                lock (pathManagers)
                {
                    pathManagers.Remove(regularity);
                }
                lock (regularityManagers)
                {
                    regularityManagers.Remove(regularity);
                }
                s_pathBuilder.SetValue(null, registered);
                s_storageProvider.SetValue(null, provider);
            }
        }
    }
}
