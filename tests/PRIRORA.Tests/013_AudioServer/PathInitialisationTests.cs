using System;
using System.Collections.Generic;
using System.IO;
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
    /// The start's "Paths" step (013's PathInitialisation): the paths of each regularity its settings file lists,
    /// made in the path store with the server's block builder (a master regularity's as formatted paths, which need
    /// the rest of the server's start: the lead's process test).
    /// </summary>
    [Collection("Console")]
    public class PathInitialisationTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_blockBuilder = typeof(PRIRORA.AudioServer.PathLib.Path).GetField("_processingBlockBuilder", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// A regularity of the settings file with no DSP-side regularity (here the VCAs) is built with the server's block
        /// builder and handed to the path store the "Path Store" step made, every regular and none past the last.
        /// </summary>
        [Fact]
        public void CreatePathsRegistersTheServersBlockBuilderAndHandsAPlainRegularityToThePathStore()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            // A fresh assigner, so the path functions made here do not clash with other tests' ones.
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            EarlyStaticConstruction.ConstructThem();
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            string settings = PathInitialisation.SettingsFilePath;
            string shipped = File.Exists(settings) ? File.ReadAllText(settings) : null;
            using (var pathStore = new PathStoreScope())
            {
                try
                {
                    File.WriteAllText(settings, "PerVca" + Environment.NewLine);
                    var created = new List<AssignerRegularity>();
                    pathStore.Store.CallWhenRegularityCreated(AssignerRegularity.PerVca, created.Add);
                    int last = AssignerRegularity.PerVca.Max();

                    new PathInitialisation().CreatePaths(new InitTimer());

                    Assert.Equal("TeltanexSerializer", s_blockBuilder.GetValue(null).GetType().Name);
                    Assert.Equal(new List<AssignerRegularity> { AssignerRegularity.PerVca }, created);
                    Assert.Equal(AssignerRegularity.PerVca, PathBuilder.Instance.PathStore.FindPath(AssignerRegularity.PerVca, last).Regularity);
                    Assert.Null(PathBuilder.Instance.PathStore.FindPath(AssignerRegularity.PerVca, last + 1));
                }
                finally
                {
                    if (shipped != null) File.WriteAllText(settings, shipped);
                    else File.Delete(settings);
                    lock (typeof(Assigner))
                        s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }
    }
}
