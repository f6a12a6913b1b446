using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Initialisation;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The start's "Paths" step (013's PathInitialisation): the paths of each regularity its settings file lists.
    /// </summary>
    public class PathInitialisationTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>
        /// Builds the paths from the shipped settings file; the path builder and block builder, registered once
        /// per process, are put back as they were.
        /// </summary>
        [Fact]
        public void CreatePathsBuildsEveryRegularOfTheFilesRegularities()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null) new TestAssigner();
            }
            EarlyStaticConstruction.ConstructThem();
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var builderField = typeof(Path).GetField("_processingBlockBuilder", BindingFlags.NonPublic | BindingFlags.Static);
            var instanceField = typeof(PathBuilder).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
            var registeredBlockBuilder = builderField.GetValue(null);
            var registeredPathBuilder = instanceField.GetValue(null);
            builderField.SetValue(null, null);
            instanceField.SetValue(null, null);
            try
            {
                var paths = new PathInitialisation();
                var created = new List<AssignerRegularity>();
                paths.CallWhenRegularityCreated(AssignerRegularity.PerMatrixChan, created.Add);

                paths.CreatePaths(new InitTimer());

                Assert.Equal(new List<AssignerRegularity> { AssignerRegularity.PerMatrixChan }, created);
                IStoresPaths store = PathBuilder.Instance.PathStore;
                Assert.Equal(AssignerRegularity.PerChan, store.FindPath(AssignerRegularity.PerChan, AssignerRegularity.PerChan.Max()).Regularity);
                Assert.NotNull(store.FindPath(AssignerRegularity.PerSoloChan, AssignerRegularity.PerSoloChan.Min()));
                Assert.Null(store.FindPath(AssignerRegularity.PerChan, AssignerRegularity.PerChan.Max() + 1));
                Assert.Null(store.FindPath(AssignerRegularity.PerVca, AssignerRegularity.PerVca.Min()));
            }
            finally
            {
                builderField.SetValue(null, registeredBlockBuilder);
                instanceField.SetValue(null, registeredPathBuilder);
            }
        }
    }
}
