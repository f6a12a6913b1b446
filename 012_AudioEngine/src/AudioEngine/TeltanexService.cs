/*
 * Wraps an external programmer executable at a fixed path to list programming cables, list the
 * devices on each cable and program a firmware file. It also sends three pin and enable messages
 * over a Connection. AttachDialog runs the listing once for all cables and then once per cable,
 * parsing the text output line by line; DeployCommand runs the programmer on one file. Every
 * public call blocks the caller: process calls wait for the programmer, and each message sender
 * sleeps for two seconds after sending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine {
    /// <summary>
    /// All working members are static; the instance constructor does nothing.
    /// </summary>
    internal sealed class TeltanexService {
        /// <summary>
        /// Every process call first checks that this file exists and returns false without running
        /// anything if it does not.
        /// </summary>
        private const string programmerPath = "C:\\altera\\qprogrammer\\bin\\quartus_pgm.exe";
        private const int initialCapacity = 8;

        public TeltanexService() {
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("UsbBlasterDriver");

        /// <summary>
        /// Fails fast: the first cable whose device listing fails makes it return false, with
        /// cableDevices holding only the cables done so far. An exception, including a duplicate
        /// cable name on Add, sets cableDevices to null. A run that finds no cables returns true
        /// with an empty map.
        /// </summary>
        public static bool AttachDialog(out Dictionary<string, List<string>> cableDevices) {
            try {
                cableDevices = new Dictionary<string, List<string>>(initialCapacity);
                List<string> tmpCableList;
                if (!ReadCableNames(out tmpCableList)) {
                    return false;
                }
                foreach (string cable in tmpCableList)
                {
                    if (!ReadDeviceNames(cable, out List<string> tmpDevList))
                    {
                        return false;
                    }
                    cableDevices.Add(cable, tmpDevList);
                }
                return true;
            }
            catch (Exception ex)
            {
                cableDevices = null;
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Could not read USB Blaster info with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the programmer in the firmware file's folder and passes only the file name. For
        /// example, a file a.pof in D:\fw runs in D:\fw with arguments -c "cable" "a.pof". Success
        /// means exit code 0.
        /// </summary>
        public static bool DeployCommand(string cable, string firmwareFile) {
            try {
                if (!File.Exists(programmerPath)) {
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string firmwareDirectory = Path.GetDirectoryName(firmwareFile);
                string filename = Path.GetFileName(firmwareFile);

                int result;
                using (Process myProcess = new Process()) {
                    myProcess.StartInfo.FileName = programmerPath;
                    myProcess.StartInfo.Arguments = "-c " + QuoteArgument(cable) + " " + QuoteArgument(filename);
                    myProcess.StartInfo.WorkingDirectory = firmwareDirectory;
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.RedirectStandardOutput = false;
                    myProcess.StartInfo.RedirectStandardError = false;
                    myProcess.Start();
                    // Waits with no timeout, so a programmer that hangs blocks the caller
                    // indefinitely.
                    myProcess.WaitForExit();
                    result = myProcess.ExitCode;
                }

                // The five-second pause happens whatever the exit code was.
                System.Threading.Thread.Sleep(5000);
                return result == 0;
            } catch (Exception ex) {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Update firmware failed with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends a single bool in a 128-byte message, then pauses for two seconds on the calling
        /// thread.
        /// </summary>
        public static void OpenIcon(Connection connection, bool enabled) {
            TxMessage message = TxMessage.Allocate((ushort)CommandCode.USB_BLASTER_RX_ENABLED, 128);
            message.AddBool(enabled);
            connection.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// The two pin states are added in argument order, first then second.
        /// </summary>
        public static void GenerateToolbar(Connection connection, bool firstPinState, bool secondPinState) {
            TxMessage message = TxMessage.Allocate((ushort)CommandCode.USB_BLASTER_RX_PIN_STATE, 128);
            message.AddBool(firstPinState);
            message.AddBool(secondPinState);
            connection.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// Same layout as GenerateToolbar but with the TX pin state command.
        /// </summary>
        public static void InsertBuilder(Connection connection, bool firstPinState, bool secondPinState) {
            TxMessage message = TxMessage.Allocate((ushort)CommandCode.USB_BLASTER_TX_PIN_STATE, 128);
            message.AddBool(firstPinState);
            message.AddBool(secondPinState);
            connection.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// States for reading device listing output: skip lines until the cable name appears,
        /// collect device lines, then stop.
        /// </summary>
        private enum ParseState {
            SearchingCable,
            ReadingDevices,
            Done
        }

        /// <summary>
        /// Null becomes an empty quoted string. Embedded quotes are removed and trailing
        /// backslashes trimmed, since a backslash right before the closing quote would escape it in
        /// Windows argument parsing. Example: a"b\ becomes "ab".
        /// </summary>
        private static string QuoteArgument(string value) {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        /// <summary>
        /// Returns true even when no cable line is found or the programmer reports an error, giving
        /// an empty list.
        /// </summary>
        private static bool ReadCableNames(out List<string> cables) {
            try {
                cables = new List<string>(initialCapacity);

                if (!File.Exists(programmerPath)) {
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string output;
                using (Process myProcess = new Process()) {
                    myProcess.StartInfo.FileName = programmerPath;
                    myProcess.StartInfo.Arguments = "-l";
                    myProcess.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.RedirectStandardOutput = true;
                    myProcess.StartInfo.RedirectStandardError = true;
                    // Standard error is read asynchronously and discarded, so a full error pipe
                    // cannot stall the process while standard output is read to the end.
                    myProcess.ErrorDataReceived += OnErrorDataReceived;
                    myProcess.Start();
                    myProcess.BeginErrorReadLine();
                    output = myProcess.StandardOutput.ReadToEnd();
                    // ReadToEnd has already waited for output to close; this five-second wait only
                    // bounds the exit after that.
                    myProcess.WaitForExit(5000);
                }
                using (StringReader reader = new StringReader(output)) {
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        ParseCableLine(line, cables);
                    }
                }
                return true;
            } catch (Exception ex) {
                cables = null;
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Could not read cable names with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A CableException from ParseDeviceLine lands in the catch, giving null and false.
        /// Reaching Done stops reading the remaining output.
        /// </summary>
        private static bool ReadDeviceNames(string cable, out List<string> devices) {
            try {
                devices = new List<string>(2);

                if (!File.Exists(programmerPath)) {
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string output;
                using (Process myProcess = new Process()) {
                    myProcess.StartInfo.FileName = programmerPath;
                    myProcess.StartInfo.Arguments = "-c " + QuoteArgument(cable) + " -a";
                    myProcess.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.RedirectStandardOutput = true;
                    myProcess.StartInfo.RedirectStandardError = true;
                    myProcess.ErrorDataReceived += OnErrorDataReceived;
                    myProcess.Start();
                    myProcess.BeginErrorReadLine();
                    output = myProcess.StandardOutput.ReadToEnd();
                    myProcess.WaitForExit(5000);
                }
                using (StringReader reader = new StringReader(output)) {
                    ParseState state = ParseState.SearchingCable;
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        ParseDeviceLine(cable, ref state, line, devices);
                        if (state == ParseState.Done)
                        {
                            break;
                        }
                    }
                }
                return true;
            } catch (Exception ex) {
                devices = null;
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Keeps any line containing USB-Blaster and drops its first three characters; such a line
        /// is always long enough for that.
        /// </summary>
        private static void ParseCableLine(string line, List<string> cables) {
            if (line.Contains("USB-Blaster")) {
                string cable = line.Substring(3);
                ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "Found cable '{0}'", cable);
                cables.Add(cable);
            }
        }

        /// <summary>
        /// Empty lines are skipped in any state. The order of checks matters: a line with both Info
        /// and Error ends the list rather than throwing. Cable matching uses Contains, so the first
        /// line that mentions the cable name anywhere starts collection. Example: the indented line
        /// "  1234ABCD  DEV" splits into two tokens and adds DEV. Any indented line with another
        /// token count, or any unindented line, ends the list.
        /// </summary>
        private static void ParseDeviceLine(string cable, ref ParseState state, string line, List<string> devices) {
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            switch (state) {
                case ParseState.SearchingCable:
                    if (line.Contains(cable))
                    {
                        state = ParseState.ReadingDevices;
                    }
                    break;
                case ParseState.ReadingDevices:
                    if (line.Contains("Info") || line.Contains("Unable to read device chain")) {
                        state = ParseState.Done;
                    } else if (line.Contains("Error") || line.Contains("Unable to lock chain")) {
                        throw new CableException("Error while parsing device names.");
                    } else if (line.StartsWith(" ")) {
                        // A null separator splits on any whitespace, and empty entries from
                        // repeated spaces are dropped.
                        string[] names = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        if (names.Length != 2) {
                            state = ParseState.Done;
                        } else {
                            string device = names[1];
                            ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "Found device '{0}'", device);
                            devices.Add(device);
                        }
                    } else {
                        state = ParseState.Done;
                    }
                    break;
            }
        }

        /// <summary>
        /// Each error line is dropped here, so standard error output never reaches the trace.
        /// </summary>
        private static void OnErrorDataReceived(object sender, DataReceivedEventArgs e) {
        }
    }
}
