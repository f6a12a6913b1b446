using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    public class PhysicalModelConfigurationTests
    {
        private sealed class ModelStore : IPhysicalModelStore
        {
            public PhysicalModel CurPhysicalModel { get; set; }
        }

        /// <summary>
        /// One configuration per process, as in the program (its helper control can be made once),
        /// on the "Tile Information" function that the tile device manager publishes.
        /// </summary>
        private static readonly Lazy<Tuple<PhysicalModelConfiguration, ModelStore, AssignableFunction>> s_bed =
            new Lazy<Tuple<PhysicalModelConfiguration, ModelStore, AssignableFunction>>(() =>
            {
                _ = PRIRORA.Tests.DeviceManagement.TileBed.Manager;
                var tileInformation = ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally("Tile Information", AssignerRegularity.PerConsole, 0, 0);
                var store = new ModelStore { CurPhysicalModel = PhysicalModel.L100 };
                return Tuple.Create(new PhysicalModelConfiguration(store), store, tileInformation);
            });

        private static TileListValueEventArgs Tiles(params TileType[] types)
        {
            var tiles = new List<TileValueEventArgs>();
            foreach (var type in types)
            {
                tiles.Add(new TileValueEventArgs { TileId = 0x7E00 + tiles.Count, TileType = type });
            }
            return new TileListValueEventArgs(tiles);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return condition();
        }

        [Fact]
        public void OnAConsoleTheModelFollowsTheFirstMasterTileOnceTheStoredConfigurationHasLoaded()
        {
            var configuration = s_bed.Value.Item1;
            var store = s_bed.Value.Item2;
            var tileInformation = s_bed.Value.Item3;
            var lastTiles = tileInformation.LastDisplayedValue;
            var platform = ProcessUtil.HardwarePlatform;
            ProcessUtil.SetHardwarePlatform(HardwarePlatform.TempestConsole);
            try
            {
                tileInformation.SendToDisplays(Tiles(TileType.LiveChannel, TileType.L300Master, TileType.Lx50Control));
                Thread.Sleep(100);
                // Before the stored configuration has loaded, the tile list is only kept.
                Assert.Equal(PhysicalModel.L100, store.CurPhysicalModel);

                configuration.ConsoleStorageGenericStorage_InitialisedFromFile();
                Assert.True(WaitFor(() => store.CurPhysicalModel == PhysicalModel.L350));

                // An expander master wins over an L500 master listed with it.
                tileInformation.SendToDisplays(Tiles(TileType.L500Master, TileType.LiveExpander));
                Assert.True(WaitFor(() => store.CurPhysicalModel == PhysicalModel.LiveExpander));

                tileInformation.SendToDisplays(Tiles(TileType.L500Master));
                Assert.True(WaitFor(() => store.CurPhysicalModel == PhysicalModel.L500L500Plus));

                // A list with no master tile, or no tile list at all, keeps the last known model.
                tileInformation.SendToDisplays(Tiles(TileType.LiveChannel));
                tileInformation.SendToDisplays(new TextValueEventArgs("no tiles"));
                Thread.Sleep(100);
                Assert.Equal(PhysicalModel.L500L500Plus, store.CurPhysicalModel);

                // Off a console the model is the PC model, whatever tiles are reported.
                ProcessUtil.SetHardwarePlatform(HardwarePlatform.Unset);
                tileInformation.SendToDisplays(Tiles(TileType.L300Master));
                Assert.True(WaitFor(() => store.CurPhysicalModel == PhysicalModel.TempestPC));
            }
            finally
            {
                ProcessUtil.SetHardwarePlatform(platform);
                if (lastTiles != null)
                {
                    tileInformation.SendToDisplays(lastTiles);
                }
            }
        }
    }
}
