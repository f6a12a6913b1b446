using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace PRIRORA.Tests.LiveMeterDataManager
{
    public class LiveMeterDataManagerTests
    {
        private static string TypeUntil(Process process, StringBuilder output, string command, string until)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            for (; ; )
            {
                lock (output)
                {
                    Assert.False(process.HasExited, "The program ended: " + output);
                    Assert.True(DateTime.UtcNow < end, "No answer from the program: " + output);
                }
                process.StandardInput.WriteLine(command);
                Thread.Sleep(2000);
                lock (output)
                {
                    if (output.ToString().Contains(until)) return output.ToString();
                }
            }
        }

        /// <summary>
        /// Starts the program as its own process and types a command on its terminal (telnet is off
        /// while EnableTelnet.cfg is absent): its start runs the meter data manager's own steps.
        /// </summary>
        [Fact]
        public void TheProgramStartsTheMeterDataForwarderAndAssignerInItsMainSection()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveMeterDataManager.exe");
            bool onMono = Type.GetType("Mono.Runtime") != null;
            var start = new ProcessStartInfo(onMono ? "mono" : exe, onMono ? "\"" + exe + "\"" : "")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            };
            var output = new StringBuilder();
            using (var process = Process.Start(start))
            {
                process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    // The forwarder's commands are there once the main section has run.
                    var seen = TypeUntil(process, output, "help", "FORWarder");
                    seen = TypeUntil(process, output, "Initialisation.ShowInitOrder", "LoadSpecialBatchFiles");

                    var main = seen.Substring(seen.IndexOf("TempestConsoleApp.Main:", StringComparison.Ordinal));
                    Assert.Matches(@"^TempestConsoleApp\.Main:\s+Meter Data Forwarder\s+Assigner\s+TempestConsoleApp\.End:\s+InitTelnetAccessControl", main);
                }
                finally
                {
                    process.Kill();
                    process.WaitForExit(10000);
                }
            }
        }
    }
}
