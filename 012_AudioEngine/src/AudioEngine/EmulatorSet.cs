/*
 * Runs an external programmer executable at a fixed path to list JTAG cables and the devices on
 * each, and to program a file through a named cable; it also sends DSP commands that release
 * program pins or restart the DSP. FreeCondition runs the executable once with -l to collect cable
 * names. It then runs it once per cable with -a, parsing standard output line by line through
 * ParseCableLine and the ParseDeviceLine state machine. ConnectEmulator programs a file over one
 * of those cable names. In the process-running methods, exceptions are caught, traced and turned
 * into a false result, while each DSP command method blocks for a fixed delay after sending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Class for updating firmware for USB Blasters in gold rack
    /// This class uses the altera quartus_pgm.exe USB blaster programmer
    /// </summary>
    /// <see href="http://www.altera.co.uk/support/software/download/programming/jtag/dl-pgm-jtag.html"/>
    internal sealed class EmulatorSet
    {
        /// <summary>
        /// Tracks ParseDeviceLine's progress through one -a listing: skip lines until the cable's
        /// own name appears, collect indented device lines, then stop. Reaching Finished makes
        /// ReadDeviceNames leave its loop.
        /// </summary>
        private enum ReadingState
        {
            WaitingForCable,
            ReadingDevices,
            Finished
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("UsbBlasterDriver");

        /// <summary>
        /// Checked with File.Exists before every run; if the file is absent, each process-running
        /// method traces and returns false without starting anything.
        /// </summary>
        private const string ProgrammerExePath = @"C:\altera\qprogrammer\bin\quartus_pgm.exe";

        /// <summary>
        /// Only the starting capacity of the cable list and dictionary; more entries still fit.
        /// </summary>
        private const int InitialCapacity = (8);

        /// <summary>
        /// Returns true with one entry per listed cable, each mapped to its device names, which may
        /// be empty; zero cables give true and an empty dictionary. If listing cables fails,
        /// devicesByCable is left empty; if a cable's device read fails, it holds only the cables
        /// read before it; on an exception it is null.
        /// </summary>
        public static bool FreeCondition(out Dictionary<string, List<string>> devicesByCable)
        {
            try
            {
                devicesByCable = new Dictionary<string, List<string>>(InitialCapacity);

                List<string> cableNames;
                if (!ReadCableNames(out cableNames)) return false;

                foreach (var cableName in cableNames)
                {
                    List<string> deviceNames;
                    if (!ReadDeviceNames(cableName, out deviceNames))
                    {
                        return false;
                    }

                    // A cable name listed twice makes Add throw, which the catch turns into false
                    // with a null dictionary.
                    devicesByCable.Add(cableName, deviceNames);
                }

                return true;
            }
            catch (Exception ex)
            {
                devicesByCable = null;
                trace.TraceEvent(TraceEventType.Error, 0, "Could not read USB Blaster info with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the programmer as -c "cable" "file" with the working directory set to the file's
        /// folder, so only the bare file name goes on the command line. Success means exit code 0;
        /// output is not redirected, so it is never inspected.
        /// </summary>
        public static bool ConnectEmulator(string cableName, string programmingFile)
        {
            try
            {
                if (!File.Exists(ProgrammerExePath))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string workingDirectory = Path.GetDirectoryName(programmingFile);
                string fileName = Path.GetFileName(programmingFile);

                int exitCode;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerExePath;
                    process.StartInfo.Arguments = "-c " + QuoteArgument(cableName) + " " + QuoteArgument(fileName);
                    process.StartInfo.WorkingDirectory = workingDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = false;

                    process.Start();
                    // No timeout here, so the call blocks until programming ends.
                    process.WaitForExit();

                    exitCode = process.ExitCode;
                }
                // Five-second pause after the process exits, taken on success and failure alike
                // before the result is returned.
                System.Threading.Thread.Sleep(5000);
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Update firmware failed with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Send a message to the DSP to release the program pins
        /// </summary>
        public static void JoinCommand(Connection connection, bool enable)
        {
            var txMessage = TxMessage.Allocate((short)DspCommandCode.ReleaseProgramPins,  (128));
            txMessage.AddBool(enable);
            connection.SendMessage(txMessage);

            // Time for DSP to restart and re-enumerate
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// Sends RestartToNotFPGAMode with the two flags packed as booleans in argument order, then
        /// blocks two seconds; nothing in these command methods catches exceptions from
        /// SendMessage.
        /// </summary>
        public static void ChangeVector(Connection connection, bool firstOption, bool secondOption)
        {
            var txMessage = TxMessage.Allocate((short)DspCommandCode.RestartToNotFPGAMode, (128));
            txMessage.AddBool(firstOption);
            txMessage.AddBool(secondOption);
            connection.SendMessage(txMessage);

            // Time for DSP to restart.
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// Same shape as ChangeVector, but with the ReleaseProgramPinsAndReboot command code.
        /// </summary>
        public static void DeleteStub(Connection connection, bool firstOption, bool secondOption)
        {
            var txMessage = TxMessage.Allocate((short)DspCommandCode.ReleaseProgramPinsAndReboot, (128));
            txMessage.AddBool(firstOption);
            txMessage.AddBool(secondOption);
            connection.SendMessage(txMessage);

            // Time for DSP to restart and re-enumerate
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// Lists cables with -l from the executable's own directory, and each standard-output line
        /// containing the cable marker becomes a name. The exit code is not checked, so a run that
        /// prints nothing still returns true with an empty list.
        /// </summary>
        private static bool ReadCableNames(out List<string> cableNames)
        {
            try
            {
                cableNames = new List<string>(InitialCapacity);

                if (!File.Exists(ProgrammerExePath))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string output;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerExePath;
                    process.StartInfo.Arguments = "-l";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    // Standard error is redirected and read asynchronously into an empty handler,
                    // so it is drained and discarded; only standard output is parsed.
                    process.ErrorDataReceived += OutputDataReceived;

                    process.Start();
                    process.BeginErrorReadLine();

                    // ReadToEnd returns only once the child closes its output, so the bounded
                    // WaitForExit after it waits at most five more seconds.
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }

                using (StringReader sr = new StringReader(output))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        ParseCableLine(line, cableNames);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                cableNames = null;
                trace.TraceEvent(TraceEventType.Error, 0, "Could not read cable names with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Lists devices with -c "cable" -a. A CableException thrown by ParseDeviceLine on an error
        /// line after the cable's header lands in the catch, so the result is false and deviceNames
        /// is null.
        /// </summary>
        private static bool ReadDeviceNames(string cableName, out List<string> deviceNames)
        {
            try
            {
                deviceNames = new List<string>(2);

                if (!File.Exists(ProgrammerExePath))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string output;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerExePath;
                    process.StartInfo.Arguments = "-c " + QuoteArgument(cableName) + " " + "-a";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += OutputDataReceived;

                    process.Start();
                    process.BeginErrorReadLine();

                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }

                using (StringReader sr = new StringReader(output))
                {
                    // Each cable's parse starts fresh in WaitingForCable, so lines before that
                    // cable's own header are ignored.
                    var readingState = ReadingState.WaitingForCable;
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        ParseDeviceLine(cableName, ref readingState, line, deviceNames);
                        if (readingState == ReadingState.Finished) break;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                deviceNames = null;
                trace.TraceEvent(TraceEventType.Error, 0, "Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Wraps the value in double quotes after deleting any embedded ones rather than escaping
        /// them: null gives "" and a"b gives "ab".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// Matches the literal "USB-Blaster" case-sensitively and keeps everything after the first
        /// three characters. For example, "[1] USB-Blaster [1-6]" yields " USB-Blaster [1-6]" with
        /// its leading space, and that exact text is later quoted after -c and searched for in the
        /// -a output.
        /// </summary>
        private static void ParseCableLine(string line, List<string> cableNames)
        {
            //[1] USB-Blaster [1-6]
            //[2] Select your cable:

            // [1] 1     <00000000> USB-Blaster
            // [1] 2     <00000000> USB-Blaster on localhost [USB-1]
            if (line.Contains("USB-Blaster"))
            {
                string cableName = line.Substring(3);
                trace.TraceEvent(TraceEventType.Information, 0, "Found cable '{0}'", cableName);

                cableNames.Add(cableName);
            }
        }

        private static void ParseDeviceLine(string cableName, ref ReadingState state, string line, List<string> deviceNames)
        {
            // Empty lines are skipped in every state, so a blank line never ends the device list.
            if (string.IsNullOrEmpty(line)) return;

            switch (state)
            {
                case ReadingState.WaitingForCable:
                    {
                        // A substring match, so any line merely containing the cable name also
                        // switches the state.
                        if (line.Contains(cableName))
                        {
                            state = ReadingState.ReadingDevices;
                        }
                        break;
                    }

                case ReadingState.Finished:
                    {
                        // If no more info then end reading
                        break;
                    }
                // Tests run in this order: a line with "Info" ends the list even if it also
                // contains "Error", and only otherwise does an error line throw.
                case ReadingState.ReadingDevices:
                    {
                        //Info: Using cable "USB-Blaster on localhost [USB-1]"
                        //Info: Using programming hardware with hardware crc check
                        if (line.Contains("Info") ||
                            line.Contains("Unable to read device chain"))
                        {
                            state = ReadingState.Finished;
                        }
                        //Error: JTAG chain could not be locked
                        //Error: No device on the cable found
                        else if (line.Contains("Error") ||
                                 line.Contains("Unable to lock chain"))
                        {
                            // Escapes ReadDeviceNames' read loop into its catch.
                            throw new CableException("Error while parsing device names.");
                        }
                        // found device ( lines are indented )
                        else if (line.StartsWith(" "))
                        {
                            //   1) PC28F00AP30x
                            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                            // A device line must split into exactly two whitespace-separated
                            // words, index and name: "   1) PC28F00AP30x" gives ["1)",
                            // "PC28F00AP30x"] and the second word is added. One word or three end
                            // the list without adding anything.
                            if (words.Length != 2)
                            {
                                state = ReadingState.Finished;
                                break;
                            }

                            string name = words[1];
                            trace.TraceEvent(TraceEventType.Information, 0, "Found device '{0}'", name);

                            deviceNames.Add(name);
                        }
                        else
                        {
                            // An unindented line that is neither an info nor an error line also
                            // ends the list.
                            state = ReadingState.Finished;
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Gives the asynchronous standard-error reading a target; every line it receives is
        /// dropped.
        /// </summary>
        private static void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
        }
    }
}
