using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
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
        /// Starts the server as its own process from its output folder, hands it to the commands typed on its
        /// terminal (telnet is off while EnableTelnet.cfg is absent) and ends it. The server keeps its console
        /// settings and hardware configuration in the config folder, which other tests read: the folder is put back
        /// as it was (what it adds goes, what it replaces or removes comes back).
        /// </summary>
        private static void RunServer(Action<Process, StringBuilder> typeCommands)
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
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
                        typeCommands(process, output);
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

        /// <summary>
        /// Every step of the start runs, the paths' among them, whose command level lists every path regularity
        /// the server made.
        /// </summary>
        [Fact]
        public void TheServerRunsEveryStepOfItsStartAndAnswersItsPathsCommands()
        {
            RunServer((process, output) =>
            {
                // The init order lists every step from the first; the PATH level is there once the start is complete.
                var seen = TypeUntil(process, output, "Initialisation.ShowInitOrder", "Startup complete in");
                var main = seen.Substring(seen.IndexOf("TempestConsoleApp.Main:", StringComparison.Ordinal));
                Assert.Matches(@"^TempestConsoleApp\.Main:\s+Early Static Construction[\s\S]*\s+Paths\s+Post Path Centre Section[\s\S]*\s+Snmp Manager\s+TempestConsoleApp\.End:", main);

                process.StandardInput.WriteLine("PATH");
                seen = TypeUntil(process, output, "help", "PerTalkbackChan Path diagnostics");
                Assert.Matches(@"PerDryChan\s+PerDryChan Path diagnostics", seen);
            });
        }

        /// <summary>
        /// The output written since the mark, once it holds the text or the wait is over.
        /// </summary>
        private static string Answer(Process process, StringBuilder output, int mark, string command, string until, int seconds = 60)
        {
            process.StandardInput.WriteLine(command);
            var end = DateTime.UtcNow.AddSeconds(seconds);
            for (; ; )
            {
                Thread.Sleep(1000);
                lock (output)
                {
                    string since = output.ToString().Substring(mark);
                    if (since.Contains(until) || DateTime.UtcNow > end) return since;
                }
            }
        }

        private static int Mark(StringBuilder output)
        {
            lock (output) return output.Length;
        }

        /// <summary>
        /// The server's jobs on good input, each once on a wrong one: a stereo channel and a mono bus formatted with
        /// DSP (the formats the start makes), a reverb in a rack slot, a path preset saved and loaded, a snapshot
        /// copied, a cue added and fired, a show saved and loaded back.
        /// </summary>
        [Fact]
        public void TheServersJobsAnswerWithTheirResultsAndRefuseAWrongInput()
        {
            string name = "ProcessTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var written = new System.Collections.Generic.List<string>();
            try
            {
                RunServer((process, output) =>
                {
                    TypeUntil(process, output, "Initialisation.ShowInitOrder", "Startup complete in");

                    Assert.Contains("1: Stereo (2 components)", Answer(process, output, Mark(output), "FXRack.Formats", "5.1"));
                    Answer(process, output, Mark(output), "PATH.PerChan.FORMAT 1 1", "Result:");
                    var path = Answer(process, output, Mark(output), "PATH.PerChan.SHOW 1", "Slaves:");
                    Assert.Contains("Format: Stereo", path);
                    Assert.Matches(@"PerDspChan \d+ \(DSP allocated\)\s+PerDspChan \d+ \(DSP allocated\)", Answer(process, output, Mark(output), "PATH.PerChan.SHOW 1", "allocated)\n", 10));
                    Assert.Contains("format 9 invalid.  Valid range is 0..4", Answer(process, output, Mark(output), "PATH.PerChan.FORMAT 2 9", "Valid range"));
                    Answer(process, output, Mark(output), "PATH.PerAux.FORMAT 1 0", "Result:");
                    Assert.Contains("Format: Mono", Answer(process, output, Mark(output), "PATH.PerAux.SHOW 1", "allocated)"));

                    Assert.Contains("Succeeded in setting slot 1.1 to type Reverb", Answer(process, output, Mark(output), "FXRack.Set 1 1 2 2 1 1", "slot 1.1"));
                    Assert.Contains("Currently type Reverb, using 2 block(s), giving 2 signal path(s). Format ID: Stereo", Answer(process, output, Mark(output), "FXRack.SHow 1 1", "Per leg data"));
                    Assert.Contains("Type 999 is not a valid rack entry type", Answer(process, output, Mark(output), "FXRack.Set 1 2 999 1 1", "rack entry type"));

                    var saved = Answer(process, output, Mark(output), "PRESETS.SAVEAS " + name + " PerChan 1 WholePath", "preset data");
                    written.Add(Regex.Match(saved, @"preset data for PerChan index 1 to (.*)").Groups[1].Value.Trim());
                    Assert.Contains(name, Answer(process, output, Mark(output), "PRESETS.LS", name));
                    Assert.DoesNotContain("Cannot load preset", Answer(process, output, Mark(output), "PRESETS.LOAD " + name + " PerChan 2", "LoadPreset: called", 10));
                    Assert.Contains("Cannot load preset", Answer(process, output, Mark(output), "PRESETS.LOAD NoSuch" + name + " PerChan 2", "Cannot load preset"));

                    Assert.Contains("Snapshot contains 1 mementos", Answer(process, output, Mark(output), "AUTO.SNAP.Copy PerChan 1 Fader 3", "mementos"));
                    string vtl = "\"vm.Bridge Virtual Tie Lines.Card 1 1-32.1.1\"".Replace("vm", Environment.MachineName);
                    Assert.Contains("returned: Ok", Answer(process, output, Mark(output), "ROUTER.Route.MAKE " + vtl + " \"" + Environment.MachineName + ".FX Loop.1 to 32.1.1\"", "returned:"));
                    Assert.Contains("1 route(s) found.", Answer(process, output, Mark(output), "ROUTER.Route.LiSt", "found."));
                    Assert.Contains("Unmake 1 routes?", Answer(process, output, Mark(output), "ROUTER.Route.UNMAKE 1", "preview routes"));
                    Assert.Contains("Unmade 1 route(s).", Answer(process, output, Mark(output), "y", "route(s)."));
                    Assert.Contains("returned: UnknownDestination", Answer(process, output, Mark(output), "ROUTER.Route.MAKE " + vtl + " " + Environment.MachineName + ".NoSuch", "returned:"));

                    // A cue is added once no fire is running (an add during a fire is refused); the new cue, the one with
                    // the highest routing id, is fired.
                    var end = DateTime.UtcNow.AddSeconds(120);
                    MatchCollection cues;
                    while ((cues = Regex.Matches(Answer(process, output, Mark(output), "AUTO.Cueman.Cuelist", "AudioServer:", 5), @"\n(\d+)\s+\d+\s+(\d+)\s+\d+\s")).Count < 3)
                    {
                        lock (output) Assert.True(DateTime.UtcNow < end, "No cue was added: " + output);
                        Answer(process, output, Mark(output), "AUTO.Cueman.Add", "AudioServer:", 5);
                    }
                    string added = cues.Cast<Match>().OrderBy(cue => int.Parse(cue.Groups[2].Value)).Last().Groups[1].Value;
                    var fired = Answer(process, output, Mark(output), "AUTO.Cueman.Fire " + added, "PerChan 1 to Format", 30);
                    Assert.Contains("Snapshot fire: \"Fire from terminal command\" Idx:" + added, fired);
                    Assert.DoesNotContain("Exception during Snapshot fire", fired);
                    Assert.Contains("No such cue", Answer(process, output, Mark(output), "AUTO.Cueman.Fire 99", "No such cue"));

                    var save = Answer(process, output, Mark(output), "PROJECTS.Save " + name, "About to save to");
                    string show = Regex.Match(save, @"About to save to (.*)").Groups[1].Value.Trim();
                    written.Add(show);
                    end = DateTime.UtcNow.AddSeconds(120);
                    while (!Answer(process, output, Mark(output), "PROJECTS.LS", "AudioServer:", 5).Contains(name))
                        lock (output) Assert.True(DateTime.UtcNow < end, "No show file was written: " + output);
                    Answer(process, output, Mark(output), "PATH.PerChan.CLEARFormat 1", "AudioServer:", 5);
                    Assert.Contains("No Format", Answer(process, output, Mark(output), "PATH.PerChan.SHOW 1", "Slaves:"));
                    var load = Answer(process, output, Mark(output), "PROJECTS.Load " + name, "Load from file: '" + name + "' Finished OK", 180);
                    Assert.Contains("Finished OK", load);
                    Assert.DoesNotContain("Purged", load);
                    Assert.Contains("Format: Stereo", Answer(process, output, Mark(output), "PATH.PerChan.SHOW 1", "Slaves:"));
                    Assert.Contains("Currently type Reverb", Answer(process, output, Mark(output), "FXRack.SHow 1 1", "Per leg data"));
                });
            }
            finally
            {
                foreach (var file in written.Where(file => file.Length > 0))
                {
                    if (File.Exists(file)) File.Delete(file);
                    if (Directory.Exists(file)) Directory.Delete(file, true);
                }
            }
        }
    }
}
