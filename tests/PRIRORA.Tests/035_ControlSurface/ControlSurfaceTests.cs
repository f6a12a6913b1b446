using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ControlSurface
{
    [Collection("ConsoleHardwareConfig")]
    public class ControlSurfaceTests
    {
        /// <summary>
        /// Starts the program as its own process (telnet is off while EnableTelnet.cfg is absent, so
        /// commands are typed on its terminal), types each command until the output holds the
        /// expected text, and stops the program.
        /// </summary>
        private static string RunAndType(params string[] commandsAndAnswers)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ControlSurface.exe");
            bool onMono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\"" : "")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            // Off a console the tile step writes no hardware configuration (no server gives the model),
            // so the program starts on the file an installed console holds; one made here is taken back.
            string configDir = SystemFilePaths.ConfigFileDir;
            Directory.CreateDirectory(configDir);
            bool madeConfig = Directory.GetFiles(configDir, "HardwareConfiguration_*.xml").Length == 0;
            if (madeConfig)
                ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(PhysicalModel.L500L500Plus, false);
            var output = new StringBuilder();
            try
            {
                using (var process = Process.Start(start))
                {
                    process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    try
                    {
                        for (int i = 0; i < commandsAndAnswers.Length; i += 2)
                        {
                            var end = DateTime.UtcNow.AddSeconds(60);
                            for (; ; )
                            {
                                string seen;
                                lock (output) seen = output.ToString();
                                Assert.False(process.HasExited, "The program ended: " + seen);
                                Assert.True(DateTime.UtcNow < end, "No answer from the program: " + seen);
                                process.StandardInput.WriteLine(commandsAndAnswers[i]);
                                Thread.Sleep(2000);
                                lock (output)
                                {
                                    if (output.ToString().Contains(commandsAndAnswers[i + 1])) break;
                                }
                            }
                        }
                        lock (output) return output.ToString();
                    }
                    finally
                    {
                        // A program that ended on its own keeps the assertion's message (with its output).
                        if (!process.HasExited) process.Kill();
                        process.WaitForExit(10000);
                    }
                }
            }
            finally
            {
                if (madeConfig)
                    foreach (var file in Directory.GetFiles(configDir, "HardwareConfiguration_*.xml"))
                        File.Delete(file);
            }
        }

        /// <summary>
        /// The app's start puts the surface's own steps in the console app's main section, in the
        /// order ConfigureInitOrder adds them, and its mid-end section right after StartGarbageTest.
        /// </summary>
        [Fact]
        public void TheInitOrderPutsTheSurfaceStepsInTheMainSectionAndTheMidEndAfterTheGarbageTest()
        {
            var seen = RunAndType("Initialisation.ShowInitOrder", "LoadSpecialBatchFiles");

            var order = seen.Substring(seen.IndexOf("TempestConsoleApp.Main:", StringComparison.Ordinal));
            Assert.Matches(@"^TempestConsoleApp\.Main:\s+Set Endpoint Master\s+Set Surface ID Master\s+Meter Data Receiver\s+Assigner\s+Status Bar\s+RalneRen\s+" +
                           @"Surface Lock Modal Dialog Client\s+Meter Settings Controls\s+FTDI Device Detection\s+Prirora Device Detection\s+FTDI Usb event monitor\s+" +
                           @"Live Tile Manager\s+Create Surface Lock\s+Live Power Status Manager\s+ControlSurfaceHealthSource\s+Sync Card Discovery\s+Sync Card Client\s+" +
                           @"InitProgressReporter \(60%\)\s+TempestConsoleApp\.End:", order);
            Assert.Matches(@"StartGarbageTest\s+LiveControlSurfaceApp\.MidEnd:\s+Set Process Priority\s+Wait For Tiles To Be Found\s+OpenAssignerService", order);
        }

        /// <summary>
        /// Once started, the command interpreter holds the commands of the parts the surface starts:
        /// its tiles, hardware configuration, sync card client, status bar and meter data receiver.
        /// </summary>
        [Fact]
        public void TheStartedProgramAnswersHelpWithTheCommandsOfThePartsItStarts()
        {
            var seen = RunAndType("help", "SyncCardClientManager");

            foreach (var level in new[] { "TILES", "HardwareConfig", "SyncCardClientManager", "StatusBar", "MeterDataReceiver", "DeviceDetector", "ASSigner" })
            {
                Assert.Contains(level, seen);
            }
        }
    }
}
