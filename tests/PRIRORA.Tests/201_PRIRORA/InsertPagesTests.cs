using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.AssignerConfig;
using PRIRORA.UIConfig;
using Xunit;

namespace PRIRORA.Tests.SmallScreen
{
    /// <summary>
    /// The control tile pages builder's insert pages step: per rack slot, the page of each effect type
    /// that the insert selector swaps into a path's insert page, paged effects holding their first page
    /// where their page selector swaps.
    /// </summary>
    public class InsertPagesTests
    {
        private static FunctionGroup Find(string name, AssignerRegularity regularity, int regular)
        {
            return GroupManager.Instance.FindFunctionGroup(new FunctionGroupId(name, regularity, regular, 0));
        }

        [Fact]
        public void InsertPagesStepBuildsTheEffectPagesOfEachRackSlot()
        {
            // The builder's path regularities are read from the config folder, which needs a platform
            // (as the other parts' tests set it).
            if (PRIRORA.UtilsLib.ProcessUtil.SoftwarePlatform == PRIRORA.UtilsLib.SoftwarePlatform.Unset)
                PRIRORA.UtilsLib.ProcessUtil.SetSoftwarePlatform(PRIRORA.UtilsLib.SoftwarePlatform.Linux);
            // The step registers its groups with the process-wide group manager: they are taken out again.
            var store = (Dictionary<ulong, FunctionGroup>)typeof(GroupManager).GetField("functionGroupsByHash", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GroupManager.Instance);
            HashSet<ulong> before;
            lock (store) before = new HashSet<ulong>(store.Keys);
            try
            {
                Type builderType = typeof(EffectsGroupSharedFunctions).Assembly.GetType("SmallScreen.PaneTokenDriveConverter");
                object builder = Activator.CreateInstance(builderType, true);
                builderType.GetMethod("BatchBuildDrive", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);

                AssignerRegularity twoInserts = PathRegularityConfig.AllPathRegularities.First(PathRegularityConfig.HasTwoInserts);
                FunctionGroup insertPage = Find("ControlTilePathEncodersFunctions.InsertPage", twoInserts, 1);
                Assert.Equal("ControlTileBlankPathEncodersFunctionsSubPage", insertPage.GetContainedFunctionGroupIds().ElementAt(insertPage.GetSwapPoints()["EffectGroup"]).Name);

                FunctionGroup geq = Find("ControlTilePathEncodersFunctions.Ins.GEQ", AssignerRegularity.PerRackSlot, 1);
                Assert.Equal("ControlTilePathEncodersFunctions.Ins.GEQ.1", geq.GetContainedFunctionGroupIds().ElementAt(geq.GetSwapPoints()["GEQPage"]).Name);
                Assert.Equal(15, Find("ControlTilePathEncodersFunctions.Ins.GEQ.3", AssignerRegularity.PerRackSlot, 1).NumFunctionGroups);

                FunctionGroup delay = Find("ControlTilePathEncodersFunctions.Ins.SimpleDelay.Content", AssignerRegularity.PerRackSlot, 2);
                Assert.Equal(15, delay.NumFunctionGroups);
                FunctionGroup firstRow = GroupManager.Instance.FindFunctionGroup(delay.GetContainedFunctionGroupIds().First());
                Assert.Equal(new[] { "TapTempoFunction.SimpleDelayDelayTime", GroupBuilder.NoFunctionId.Name, GroupBuilder.NoFunctionId.Name, "SimpleDelayDelayTime" },
                    firstRow.GetFunctionIds().Select(f => f.Name).ToArray());
            }
            finally
            {
                lock (store)
                {
                    foreach (ulong key in store.Keys.Where(k => !before.Contains(k)).ToList())
                        store.Remove(key);
                }
            }
        }
    }
}
