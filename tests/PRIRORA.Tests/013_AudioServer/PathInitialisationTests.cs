using System.Collections.Generic;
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
    /// The start's "Paths" step (013's PathInitialisation): the paths of each regularity its settings file lists,
    /// handed to the path store.
    /// </summary>
    public class PathInitialisationTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>
        /// Builds the paths from the shipped settings file into the path store the "Path Store" step made.
        /// </summary>
        [Fact]
        public void CreatePathsHandsEveryRegularOfTheFilesRegularitiesToThePathStore()
        {
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null) new TestAssigner();
            }
            EarlyStaticConstruction.ConstructThem();
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            using (var pathStore = new PathStoreScope())
            {
                var created = new List<AssignerRegularity>();
                pathStore.Store.CallWhenRegularityCreated(AssignerRegularity.PerMatrixChan, created.Add);

                new PathInitialisation().CreatePaths(new InitTimer());

                Assert.Equal(new List<AssignerRegularity> { AssignerRegularity.PerMatrixChan }, created);
                IStoresPaths store = PathBuilder.Instance.PathStore;
                Assert.Same(pathStore.Store, store);
                Assert.Equal(AssignerRegularity.PerChan, store.FindPath(AssignerRegularity.PerChan, AssignerRegularity.PerChan.Max()).Regularity);
                Assert.NotNull(store.FindPath(AssignerRegularity.PerSoloChan, AssignerRegularity.PerSoloChan.Min()));
                Assert.Null(store.FindPath(AssignerRegularity.PerChan, AssignerRegularity.PerChan.Max() + 1));
                Assert.Null(store.FindPath(AssignerRegularity.PerVca, AssignerRegularity.PerVca.Min()));
            }
        }
    }
}
