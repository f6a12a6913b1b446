using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.SiblingFormattedPath;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// The odd/even pair format manager (014, AudioServer.Common): a two-leg format set on either
    /// path of a pair spans both paths, each carrying its leg; the paths are sibling formatted paths
    /// in a path store.
    /// </summary>
    public class SiblingPathFormatTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>
        /// The program's path configuration gives a path its blocks; these paths have none.
        /// </summary>
        private sealed class NoBlocksConfig : PathConfig
        {
            public override IReadOnlyList<Path.ProcessingBlockType> GetProcessingBlockTypesIncluded(AssignerRegularity regularity) => new Path.ProcessingBlockType[0];
        }

        private sealed class NoBlocksBuilder : PathProcessingBlockBuilder
        {
            public NoBlocksBuilder() : base(new NoBlocksConfig()) { }
        }

        // The ipMIDI ports have a known regular range (1 to 20), which the manager walks.
        private const AssignerRegularity Regularity = AssignerRegularity.PerIpMidiPort;

        /// <summary>
        /// Makes the pair's paths with the path builder the program registers once per process; the
        /// registration is put back as it was.
        /// </summary>
        private static SimplePathStore NewPair(int odd)
        {
            Assert.NotNull(s_assigner.Value);
            EarlyStaticConstruction.ConstructThem();
            var builderField = typeof(Path).GetField("_processingBlockBuilder", BindingFlags.NonPublic | BindingFlags.Static);
            var registered = builderField.GetValue(null);
            builderField.SetValue(null, new NoBlocksBuilder());
            try
            {
                var store = new SimplePathStore();
                store.StorePath(new SiblingFormattedPath(Regularity, odd));
                store.StorePath(new SiblingFormattedPath(Regularity, odd + 1));
                return store;
            }
            finally
            {
                builderField.SetValue(null, registered);
            }
        }

        private static SiblingFormattingInfo Info(SimplePathStore store, int regular) =>
            ((ISiblingFormattedPath)store.FindPath(Regularity, regular)).SiblingFormattingInfo;

        [Fact]
        public void AStereoFormatSpansThePairAndMonoSplitsItAgain()
        {
            var store = NewPair(3);
            var manager = new OddEvenPairPathFormatManager(Regularity, store);
            var stereo = StandardFormats.StereoFormat.FormatComponents;
            int oddChanges = 0;
            Info(store, 3).FormatComponentChangedEvent += () => oddChanges++;

            // Set through the even path, the format still starts on the odd one.
            manager.SetFormat(4, StandardFormats.StereoFormat, FormatChangeType.SetFormat);
            Assert.Same(stereo[0], Info(store, 3).GetFormatComponent());
            Assert.Same(stereo[1], Info(store, 4).GetFormatComponent());
            Assert.Equal(1, Info(store, 4).GetLegNumber());
            Assert.Equal(1, oddChanges);

            manager.SetFormat(3, StandardFormats.MonoFormat, FormatChangeType.SetFormat);
            Assert.Same(StandardFormats.MonoFormat.FormatComponents[0], Info(store, 3).GetFormatComponent());
            Assert.Same(StandardFormats.MonoFormat.FormatComponents[0], Info(store, 4).GetFormatComponent());
            Assert.Equal(0, Info(store, 4).GetLegNumber());
        }

        [Fact]
        public void AFormatOfMoreThanTwoLegsLeavesThePairAsItWas()
        {
            var store = NewPair(5);
            var manager = new OddEvenPairPathFormatManager(Regularity, store);
            manager.SetFormat(5, StandardFormats.StereoFormat, FormatChangeType.SetFormat);

            manager.SetFormat(5, Format.GetAllFormats().Single(f => f.DisplayName == "5.1"), FormatChangeType.SetFormat);

            Assert.Same(StandardFormats.StereoFormat.FormatComponents[1], Info(store, 6).GetFormatComponent());
        }
    }
}
