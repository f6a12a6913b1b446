using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.DanteStageBoxDriver
{
    /// <summary>
    /// The STAGEbox command level as the device command levels take it: the part's exported
    /// device command composed by MEF, with the commands the part exports, and its level added to
    /// a level of the interpreter of the tests' own.
    /// </summary>
    [Collection("Console")]
    public class StageBoxCommandsTests
    {
        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(global::PRIRORA.DanteStageBox.Driver.DriverComposer).Assembly));
            var deviceCommand = container.GetExportedValues<IDeviceCommand>().Single();
            Singleton<Interp>.Instance.FindOrAddLevel("SBTEST", "The stage box commands under test.").AddCmd(deviceCommand.BuildCmd());
            return true;
        });

        private static string Type(params string[] lines)
        {
            Assert.True(composed.Value);
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);
        }

        [Fact]
        public void ShowDevicesListsTheHostedDevices()
        {
            var driver = DriverComposerTests.Integrate(DriverComposerTests.SixteenIn, 48);

            var output = Type("SBTEST.STAGEbox.SHOWdevices");

            Assert.Contains(driver.ToString(), output);
        }

        [Fact]
        public void AutoGainRunsOneProgrammeOverTheHostedStageBoxesUntilStopped()
        {
            DriverComposerTests.Integrate(DriverComposerTests.EightInOut, 49);
            try
            {
                // With no device named, every hosted stage box is taken; a second start is refused
                // while the first programme runs.
                var output = Type("SBTEST.STAGEbox.AUTOGAIN -d 200 -c 4 -l 10 -h 12", "SBTEST.STAGEbox.AUTOGAIN");
                Assert.Contains("Using devices: \"UNINTEGRATED\"", output);
                Assert.Contains("Programme already underway.", output);
            }
            finally
            {
                Assert.Contains("Programme stopped.", Type("SBTEST.STAGEbox.AUTOGAIN -s"));
            }

            Assert.Contains("No programme underway.", Type("SBTEST.STAGEbox.AUTOGAIN -s"));
        }

        [Fact]
        public void AutoGainStartsNoProgrammeWhenNoNamedStageBoxIsHosted()
        {
            var output = Type("SBTEST.STAGEbox.AUTOGAIN NOSUCHBOX");
            string stopOutput;
            try
            {
                Assert.Contains("No matching devices found.", output);
            }
            finally
            {
                stopOutput = Type("SBTEST.STAGEbox.AUTOGAIN -s");
            }

            // Nothing was started, so there is nothing to stop.
            Assert.Contains("No programme underway.", stopOutput);
        }
    }
}
