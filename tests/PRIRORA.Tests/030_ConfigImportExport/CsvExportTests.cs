using System;
using System.Collections.Generic;
using System.IO;
using ConfigImportExport;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConfigImportExport
{
    /// <summary>
    /// The export browser's CSV writer of channel paths (the browser itself stands on the file
    /// system functions, which need the console's C: drive, and does not run here).
    /// </summary>
    public class CsvExportTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "PRIRORA.Tests.030." + Guid.NewGuid().ToString("N"));

        public CsvExportTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static DualInputPathExportData Channel(int display, string name, params string[] formatNames)
        {
            return new DualInputPathExportData(AssignerRegularity.PerChan, display, name, formatNames);
        }

        [Fact]
        public void ChannelPathsAreExportedOneRowEachWithTheDevicesAndPatchesOfTheirTwoInputs()
        {
            var vox = Channel(3, "Vox, lead", "");
            vox.Input1RouteInfo[0].DeviceName = "Stage box 1";
            vox.Input1RouteInfo[0].PatchInfo = "Mic 4";
            vox.Input2RouteInfo[0].DeviceName = "Dante";
            vox.Input2RouteInfo[0].PatchInfo = "Ch 12";
            var kick = Channel(1, "Kick", "");
            string file = Path.Combine(dir, "paths.csv");

            Assert.True(new CsvExporter(file, new List<PathExportData> { vox, kick }).Export(false));

            Assert.Equal(new[]
            {
                "Channel,Name,Input A I/O,Input A Input,Input B I/O,Input B Input",
                "3,\"Vox, lead\",Stage box 1,Mic 4,Dante,Ch 12",
                "1,Kick,,,,",
            }, File.ReadAllLines(file));
        }

        [Fact]
        public void NothingIsWrittenForNoPathsOrOverAnExistingFile()
        {
            string empty = Path.Combine(dir, "empty.csv");
            Assert.False(new CsvExporter(empty, new List<PathExportData>()).Export(false));
            Assert.False(File.Exists(empty));

            string existing = Path.Combine(dir, "existing.csv");
            File.WriteAllText(existing, "kept");
            Assert.False(new CsvExporter(existing, new List<PathExportData> { Channel(1, "Kick", "") }).Export(false));
            Assert.Equal("kept", File.ReadAllText(existing));
        }

        [Fact]
        public void APathOfAnotherKindOrWithMoreThanOneLegKeepsItsRowWithoutInputs()
        {
            var aux = new DualInputPathExportData(AssignerRegularity.PerAux, 2, "Reverb", new[] { "" });
            var pair = Channel(5, "Keys", "L", "R");
            pair.Input1RouteInfo[0].DeviceName = "Stage box 1";
            string file = Path.Combine(dir, "other.csv");

            Assert.True(new CsvExporter(file, new List<PathExportData> { aux, pair }).Export(false));

            var lines = File.ReadAllLines(file);
            Assert.Equal(",,,,,", lines[1]);
            Assert.Equal("5,Keys,,,,", lines[2]);
        }
    }
}
