using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    [Collection("ConsoleHardwareConfig")]
    public class LiveAudioServerProcessTests
    {
        private static string TypeUntil(Process process, StringBuilder output, string command, string until)
        {
            // The start waits up to 2 minutes for the showfile client's first restore before it goes on.
            var end = DateTime.UtcNow.AddSeconds(300);
            for (; ; )
            {
                lock (output)
                {
                    Assert.False(process.HasExited, "The program ended: " + output);
                    Assert.True(DateTime.UtcNow < end, "No answer from the program: " + output);
                }
                process.StandardInput.WriteLine(command);
                Thread.Sleep(3000);
                lock (output)
                {
                    if (output.ToString().Contains(until)) return output.ToString();
                }
            }
        }

        /// <summary>
        /// Starts the server as its own process from its output folder and types commands on its terminal (telnet is
        /// off while EnableTelnet.cfg is absent): every step of its start runs, the paths' among them, whose command
        /// level lists every path regularity the server made.
        /// </summary>
        [Fact]
        public void TheServerRunsEveryStepOfItsStartAndAnswersItsPathsCommands()
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            // The server keeps its console settings and hardware configuration in the config folder, which other tests
            // read: the folder is put back as it was (what it adds goes, what it replaces or removes comes back).
            string configDir = SystemFilePaths.ConfigFileDir;
            var before = Directory.Exists(configDir)
                ? Directory.GetFiles(configDir).ToDictionary(file => file, File.ReadAllBytes)
                : new System.Collections.Generic.Dictionary<string, byte[]>();

            // Its own output folder, as the README starts it: the composition reads every assembly beside it.
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "PRIRORA.sln"))) root = root.Parent;
            string folder = Path.Combine(root.FullName, "135_LiveAudioServer", "bin", "Debug", "net48");
            string exe = Path.Combine(folder, "LiveAudioServer.exe");
            bool onMono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\"" : "")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = folder,
            };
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
                        // The init order lists every step from the first; the PATH level is there once the start is complete.
                        var seen = TypeUntil(process, output, "Initialisation.ShowInitOrder", "Startup complete in");
                        var main = seen.Substring(seen.IndexOf("TempestConsoleApp.Main:", StringComparison.Ordinal));
                        Assert.Matches(@"^TempestConsoleApp\.Main:\s+Early Static Construction[\s\S]*\s+Paths\s+Post Path Centre Section[\s\S]*\s+Snmp Manager\s+TempestConsoleApp\.End:", main);

                        process.StandardInput.WriteLine("PATH");
                        seen = TypeUntil(process, output, "help", "PerTalkbackChan Path diagnostics");
                        Assert.Matches(@"PerDryChan\s+PerDryChan Path diagnostics", seen);
                    }
                    finally
                    {
                        if (!process.HasExited) process.Kill();
                        process.WaitForExit(10000);
                    }
                }
            }
            finally
            {
                if (Directory.Exists(configDir))
                    foreach (var file in Directory.GetFiles(configDir).Except(before.Keys))
                        File.Delete(file);
                foreach (var file in before)
                    File.WriteAllBytes(file.Key, file.Value);
            }
        }
    }
}
