using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.SiblingFormattedPath;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The switched format blocks (014): a press on the block's "Stereo" switch sets its path (or its odd/even pair of
    /// paths) to stereo, the pair block's "Mono" switch back to mono; a consecutive block's "Format" menu sets a format
    /// over as many paths as it has legs, through the regularity's format list.
    /// </summary>
    [Collection("Console")]
    public class SwitchedFormatBlockTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static readonly FieldInfo s_blockBuilder = typeof(Path).GetField("_processingBlockBuilder", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_pathBuilder = typeof(PathBuilder).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly FieldInfo s_storageProvider = typeof(MementoFileStorageGenericStorage).GetField("_storageProvider", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The project file storage the program's start hands the switches (one per file and category).</summary>
        private sealed class TestStorageProvider : IMementoFileStorageProvider
        {
            public MementoFileStorage GetMementoFileStorage(FileStorageFileId fileId, FileStorageCategory category) => new MementoFileStorage(fileId, category);
        }

        private const AssignerRegularity Regularity = AssignerRegularity.PerIpMidiPort;

        private sealed class NoBlocksConfig : PathConfig
        {
            public override IReadOnlyList<Path.ProcessingBlockType> GetProcessingBlockTypesIncluded(AssignerRegularity regularity) => new Path.ProcessingBlockType[0];
        }

        private sealed class NoBlocksBuilder : PathProcessingBlockBuilder
        {
            public NoBlocksBuilder() : base(new NoBlocksConfig()) { }
        }

        /// <summary>The program's one path builder, holding the given store.</summary>
        private sealed class TestPathBuilder : PathBuilder
        {
            public TestPathBuilder(IStoresPaths store) { RegisterPathStore(store); }
            public void RegularityCreated(AssignerRegularity regularity) => CallRegularityCreatedCallbacks(regularity);
        }

        private static void Press(string name, int regular)
        {
            var control = new EventAssignerControl("SwitchedFormatBlockTests." + name + regular, Regularity, regular, 0);
            s_assigner.Value.AssignById(control, new FunctionId(name, Regularity, regular, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
        }

        [Fact]
        public void TheStereoSwitchSetsItsPathToStereo()
        {
            Assert.NotNull(s_assigner.Value);
            EarlyStaticConstruction.ConstructThem();
            var registered = s_blockBuilder.GetValue(null);
            var provider = s_storageProvider.GetValue(null);
            s_blockBuilder.SetValue(null, new NoBlocksBuilder());
            s_storageProvider.SetValue(null, provider ?? new TestStorageProvider());
            try
            {
                var path = new SimpleFormattedPath(Regularity, 11, StandardFormats.MonoFormat);
                var changes = new List<FormatChangeType>();
                path.FormatChangedEvent += changes.Add;
                new SwitchedFormatSimplePathFormatProcessingBlock(path, false);

                Press("Stereo", 11);

                Assert.Same(StandardFormats.StereoFormat, path.GetFormat());
                Assert.Equal(FormatChangeType.SetFormat, Assert.Single(changes));
            }
            finally
            {
                s_blockBuilder.SetValue(null, registered);
                s_storageProvider.SetValue(null, provider);
            }
        }

        [Fact]
        public void ThePairBlockSetsBothPathsAndItsMonoSwitchSplitsThem()
        {
            Assert.NotNull(s_assigner.Value);
            EarlyStaticConstruction.ConstructThem();
            var registeredBlocks = s_blockBuilder.GetValue(null);
            var registeredPaths = s_pathBuilder.GetValue(null);
            var provider = s_storageProvider.GetValue(null);
            s_storageProvider.SetValue(null, provider ?? new TestStorageProvider());
            s_blockBuilder.SetValue(null, new NoBlocksBuilder());
            s_pathBuilder.SetValue(null, null);
            try
            {
                var store = new SimplePathStore();
                store.StorePath(new SiblingFormattedPath(Regularity, 13));
                store.StorePath(new SiblingFormattedPath(Regularity, 14));
                var builder = new TestPathBuilder(store);
                new SwitchedFormatOddEvenPairPathFormatProcessingBlock(Regularity, 13, false);
                builder.RegularityCreated(Regularity);
                Func<int, SiblingFormattingInfo> info = r => ((ISiblingFormattedPath)store.FindPath(Regularity, r)).SiblingFormattingInfo;

                Press("Stereo", 13);
                Assert.Same(StandardFormats.StereoFormat.FormatComponents[0], info(13).GetFormatComponent());
                Assert.Same(StandardFormats.StereoFormat.FormatComponents[1], info(14).GetFormatComponent());

                Press("Mono", 13);
                Assert.Same(StandardFormats.MonoFormat.FormatComponents[0], info(14).GetFormatComponent());
            }
            finally
            {
                s_blockBuilder.SetValue(null, registeredBlocks);
                s_pathBuilder.SetValue(null, registeredPaths);
                s_storageProvider.SetValue(null, provider);
            }
        }

        [Fact]
        public void TheFormatMenuSpreadsAFormatOverConsecutivePathsFromOddOnesOnly()
        {
            Assert.NotNull(s_assigner.Value);
            EarlyStaticConstruction.ConstructThem();
            const AssignerRegularity regularity = Regularity;
            // The regularity's format list is kept in the console's storage, which needs the platform.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var registeredBlocks = s_blockBuilder.GetValue(null);
            var registeredPaths = s_pathBuilder.GetValue(null);
            var provider = s_storageProvider.GetValue(null);
            s_storageProvider.SetValue(null, provider ?? new TestStorageProvider());
            s_blockBuilder.SetValue(null, new NoBlocksBuilder());
            s_pathBuilder.SetValue(null, null);
            try
            {
                var store = new SimplePathStore();
                // The paths 15 to 18 of the regularity, each with its block (the other tests hold the lower paths).
                for (int regular = 15; regular <= 18; regular++)
                {
                    store.StorePath(new SiblingFormattedPath(regularity, regular));
                }
                var builder = new TestPathBuilder(store);
                for (int regular = 15; regular <= 18; regular++)
                {
                    new SwitchedFormatConsecutiveBlockPathFormatProcessingBlock(regularity, regular, false, true, false);
                }
                builder.RegularityCreated(regularity);
                Func<int, SiblingFormattingInfo> info = r => ((ISiblingFormattedPath)store.FindPath(regularity, r)).SiblingFormattingInfo;
                Action<int, Format> choose = (regular, format) =>
                {
                    var control = new EventAssignerControl("SwitchedFormatBlockTests.Format" + regular, regularity, regular, 0);
                    s_assigner.Value.AssignById(control, new FunctionId("Format", regularity, regular, 0));
                    control.Send(new FormatIdValueEventArgs(format.GetFormatId()));
                };

                choose(15, StandardFormats.StereoFormat);
                Assert.Same(StandardFormats.StereoFormat.FormatComponents[0], info(15).GetFormatComponent());
                Assert.Same(StandardFormats.StereoFormat.FormatComponents[1], info(16).GetFormatComponent());

                // A wide format may not start on an even path: the path stays as it was.
                choose(18, StandardFormats.StereoFormat);
                Assert.Same(StandardFormats.MonoFormat.FormatComponents[0], info(18).GetFormatComponent());
            }
            finally
            {
                s_blockBuilder.SetValue(null, registeredBlocks);
                s_pathBuilder.SetValue(null, registeredPaths);
                s_storageProvider.SetValue(null, provider);
            }
        }
    }
}
