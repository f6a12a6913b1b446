/*
 * Drives an external programmer executable at a fixed path, and a DSP connection, to work with
 * USB-Blaster cables. RebuildPath runs the programmer once to list cables and once per cable to
 * list its devices, parsing the text output line by line into a cable-to-devices map.
 * DisconnectBitmap runs it to program a file through a named cable, and three more methods send
 * USB-Blaster requests to the DSP over a Connection. Each public method blocks its caller, either
 * while waiting on the process or by sleeping for a fixed time afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioEngineLib.UsbBlaster;

namespace AudioEngine
{
    internal sealed class SymbolHelper
    {
        /// <summary>
        /// Device parsing only moves forward: FindingCable until the cable's own line,
        /// ReadingDevices for the indented lines after it, then Finished, which stops the read
        /// loop.
        /// </summary>
        private enum ParseState
        {
            FindingCable,

            ReadingDevices,

            Finished
        }

        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("UsbBlasterDriver");

        /// <summary>
        /// A fixed absolute path; each method that runs it checks that it exists first and returns
        /// false with a logged error otherwise.
        /// </summary>
        private const string ProgrammerPath =
            @"C:\altera\qprogrammer\bin\quartus_pgm.exe";

        private const int DefaultCapacity = 8;

        public SymbolHelper()
        {
        }

        /// <summary>
        /// On a false return the map may be partly filled with cables read before the one that
        /// failed; it is null only when an exception escapes. A duplicate cable name makes Add
        /// throw, which ends here with null and false.
        /// </summary>
        public static bool RebuildPath(
            out Dictionary<string, List<string>> devicesByCable)
        {
            try
            {
                devicesByCable = new Dictionary<string, List<string>>(DefaultCapacity);
                List<string> cables;
                if (!ReadCableNames(out cables))
                {
                    return false;
                }

                foreach (var cable in cables)
                {
                    List<string> devices;
                    if (!ReadDeviceNames(cable, out devices))
                    {
                        return false;
                    }

                    devicesByCable.Add(cable, devices);
                }

                return true;
            }
            catch (Exception ex)
            {
                devicesByCable = null;
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not read USB Blaster info with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The programmer runs in the file's own folder and gets only the file name, with the
        /// quoted cable name after -c. WaitForExit has no timeout, so this returns only after the
        /// programmer exits; success means an exit code of 0.
        /// </summary>
        public static bool DisconnectBitmap(string cableName, string programmingFilePath)
        {
            try
            {
                if (!File.Exists(ProgrammerPath))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                var directoryName = Path.GetDirectoryName(programmingFilePath);
                var fileName = Path.GetFileName(programmingFilePath);
                int exitCode;
                using (var process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerPath;
                    process.StartInfo.Arguments = "-c " + QuoteArgument(cableName) + " " + QuoteArgument(fileName);
                    process.StartInfo.WorkingDirectory = directoryName;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = false;
                    process.Start();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                // A fixed 5 s pause follows every run, whatever the exit code.
                Thread.Sleep(5000);
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0 ,
                    "Update firmware failed with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a UsbBlasterListDevice request carrying the enable flag, then sleeps 2 s on the
        /// calling thread; no reply is read here.
        /// </summary>
        public static void DisposeFunction(Connection connection, bool enable)
        {
            var txMessage = TxMessage.Allocate((int) TxMessage.DspReqCmd.UsbBlasterListDevice, 128);
            txMessage.AddBool(enable);
            connection.SendMessage(txMessage, false);
            Thread.Sleep(2000);
        }

        /// <summary>
        /// The two flags follow the command in the order given, so callers must pass them in that
        /// order.
        /// </summary>
        public static void ConnectNode(Connection connection, bool firstFlag, bool secondFlag)
        {
            var txMessage = TxMessage.Allocate((int) TxMessage.DspReqCmd.UsbBlasterExecuteFlash, 128);
            txMessage.AddBool(firstFlag);
            txMessage.AddBool(secondFlag);
            connection.SendMessage(txMessage, false);
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Same layout and 2 s pause as ConnectNode, but with the verify-or-blank command.
        /// </summary>
        public static void ChangeCommand(Connection connection, bool firstFlag, bool secondFlag)
        {
            var txMessage = TxMessage.Allocate((int) TxMessage.DspReqCmd.UsbBlasterExecuteVerifyOrBlank, 128);
            txMessage.AddBool(firstFlag);
            txMessage.AddBool(secondFlag);
            connection.SendMessage(txMessage, false);
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Strips embedded double quotes instead of escaping them and treats null as empty, so a"b
        /// becomes "ab" and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        private static bool ReadCableNames(out List<string> cables)
        {
            try
            {
                cables = new List<string>(DefaultCapacity);
                if (!File.Exists(ProgrammerPath))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                string output;
                using (var process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerPath;
                    process.StartInfo.Arguments = "-l";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    process.BeginErrorReadLine();
                    // Standard output is read to the end before waiting, and standard error is
                    // drained asynchronously, so neither pipe can fill and stall the process. The
                    // result of the 5 s WaitForExit is not checked.
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }

                using (var stringReader = new StringReader(output))
                {
                    string text;
                    while ((text = stringReader.ReadLine()) != null)
                    {
                        ParseCableLine(text, cables);
                    }
                }

                // Success only means the programmer ran; output with no cable lines still returns
                // true with an empty list.
                return true;
            }
            catch (Exception ex)
            {
                cables = null;
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not read cable names with: {0}", ex.Message);
                return false;
            }
        }

        private static bool ReadDeviceNames(string cableName, out List<string> devices)
        {
            try
            {
                devices = new List<string>(2);
                if (!File.Exists(ProgrammerPath))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                string output;
                using (var process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerPath;
                    process.StartInfo.Arguments = "-c " + QuoteArgument(cableName) + " -a";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    process.BeginErrorReadLine();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }

                using (var stringReader = new StringReader(output))
                {
                    var state = ParseState.FindingCable;
                    string text;
                    while ((text = stringReader.ReadLine()) != null)
                    {
                        // Reading stops as soon as the parser reports Finished, so any lines after
                        // the device block are ignored.
                        ParseDeviceLine(cableName, ref state, text, devices);
                        if (state == ParseState.Finished)
                        {
                            break;
                        }
                    }
                }

                // A CableException thrown by ParseDeviceLine is caught below and gives null and
                // false.
                return true;
            }
            catch (Exception ex)
            {
                devices = null;
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Any line containing USB-Blaster counts, and its first three characters are dropped, so
        /// "1) USB-Blaster [USB-0]" becomes "USB-Blaster [USB-0]". That text is what
        /// ReadDeviceNames later searches for and passes after -c.
        /// </summary>
        private static void ParseCableLine(string line, List<string> cables)
        {
            if (line.Contains("USB-Blaster"))
            {
                var text = line.Substring(3);
                Trace.TraceEvent(
                    TraceEventType.Information, 0, "Found cable '{0}'", text);
                cables.Add(text);
            }
        }

        /// <summary>
        /// Empty lines are skipped in every state and never end the device block.
        /// </summary>
        private static void ParseDeviceLine(string cableName, ref ParseState state, string line,
            List<string> devices)
        {
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            var currentState = state;
            switch (currentState)
            {
                case ParseState.FindingCable:
                    if (line.Contains(cableName))
                    {
                        state = ParseState.ReadingDevices;
                    }

                    break;

                case ParseState.ReadingDevices:
                    // The checks run in this order, so a line containing both Info and Error ends
                    // the block instead of throwing.
                    if (line.Contains("Info") ||
                        line.Contains("Unable to read device chain"))
                    {
                        state = ParseState.Finished;
                    }
                    else if (line.Contains("Error") || line.Contains("Unable to lock chain"))
                    {
                        throw new CableException(
                            "Error while parsing device names.");
                    }
                    else if (!line.StartsWith(" "))
                    {
                        // An unindented line means the device block is over.
                        state = ParseState.Finished;
                    }
                    else
                    {
                        // An indented line must split on whitespace into exactly two tokens, and
                        // the second is the device name: "  ID1   DEV_A" adds DEV_A, while any
                        // other token count ends the block.
                        var array = line.Split(null as char[], StringSplitOptions.RemoveEmptyEntries);
                        if (array.Length != 2)
                        {
                            state = ParseState.Finished;
                        }
                        else
                        {
                            var text = array[1];
                            Trace.TraceEvent(
                                TraceEventType.Information, 0, "Found device '{0}'", text);
                            devices.Add(text);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// An empty handler: error output is read only so its pipe empties, and the text is
        /// discarded.
        /// </summary>
        private static void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }
    }
}
