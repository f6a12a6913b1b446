/*
 * Runs an external programmer executable at a fixed path to list cables and the devices on each,
 * and to program a device, and sends the DSP messages that switch programming mode and chain
 * selection and configuration. TryGetDevicesPerCable runs the programmer with -l and collects
 * cable names from its output, then runs it with -c and -a for each cable and reads that output
 * through a small state machine in ParseDeviceLine. ProgramDevice runs the programmer in the
 * programming file's folder and counts exit code 0 as success. ProgramDevice blocks for five
 * seconds after the programmer exits and each Send method blocks for two seconds after sending, so
 * callers wait out those delays.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.Severity;

namespace AudioEngine
{
    internal sealed class UsbBlasterDriver
    {
        /// <summary>
        /// ProgramDevice, TryGetCableNames and TryGetDeviceNames each check that this file exists
        /// and return false if it does not.
        /// </summary>
        private const string ProgrammerPath = "C:\\altera\\qprogrammer\\bin\\quartus_pgm.exe";
        private const int InitialCapacity = 8;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("UsbBlasterDriver");

        /// <summary>
        /// Returns true with an empty dictionary when no cables are found. If a device query fails,
        /// it returns false and leaves the partly filled dictionary in the out value. A repeated
        /// cable name makes Add throw, which is caught and sets it to null.
        /// </summary>
        public static bool TryGetDevicesPerCable(out Dictionary<string, List<string>> devicesPerCable)
        {
            try
            {
                devicesPerCable = new Dictionary<string, List<string>>(InitialCapacity);
                List<string> list;

                if (TryGetCableNames(out list) == false)
                {
                    return false;
                }

                foreach (string name in list)
                {
                    List<string> list2;
                    if (TryGetDeviceNames(name, out list2) == false)
                    {
                        return false;
                    }

                    devicesPerCable.Add(name, list2);
                }

                return true;
            }
            catch (Exception ex)
            {
                devicesPerCable = null;
                Trace.TraceEvent(TraceEventType.Error, 0, "Could not read USB Blaster info with: {0}",
                    ex.Message);
                return false;
            }
        }

        public static bool ProgramDevice(string cableName, string programmingFilePath)
        {
            try
            {
                if (System.IO.File.Exists(ProgrammerPath) == false)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                // The programmer runs in the file's folder and is given only the file name, so it
                // finds the file relative to its working directory.
                string directoryName = System.IO.Path.GetDirectoryName(programmingFilePath);
                string fileName = System.IO.Path.GetFileName(programmingFilePath);
                int exitCode;

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerPath;
                    // For cable "Cable [USB-0]" and file "C:\fw\image.bin" the arguments are -c
                    // "Cable [USB-0]" "image.bin".
                    process.StartInfo.Arguments = "-c " + QuoteArgument(cableName) + " " + QuoteArgument(fileName);
                    process.StartInfo.WorkingDirectory = directoryName;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = false;
                    process.Start();
                    // Without a timeout, this waits as long as the programmer runs.
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                // Pauses for five seconds after every run, whether or not it succeeded, before
                // returning the result.
                Thread.Sleep(5000);
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Update firmware failed with: {0}",
                    ex.Message);
                return false;
            }
        }

        public static void SendProgrammingModeMessage(Connection connection, bool enabled)
        {
            // Message 30 carries one bool, and the call then blocks for two seconds.
            TxMessage txMessage = TxMessage.Allocate(30, 128);
            txMessage.AddBool(enabled);
            connection.SendMessage(txMessage, false);
            Thread.Sleep(2000);
        }

        public static void SendChainSelectMessage(Connection connection, bool first, bool second)
        {
            // Message 31 carries two bools, and the call then blocks for two seconds.
            TxMessage txMessage = TxMessage.Allocate(31, 128);
            txMessage.AddBool(first);
            txMessage.AddBool(second);
            connection.SendMessage(txMessage, false);
            Thread.Sleep(2000);
        }

        public static void SendChainConfigMessage(Connection connection, bool first, bool second)
        {
            // Message 32 carries two bools, and the call then blocks for two seconds.
            TxMessage txMessage = TxMessage.Allocate(32, 128);
            txMessage.AddBool(first);
            txMessage.AddBool(second);
            connection.SendMessage(txMessage, false);
            Thread.Sleep(2000);
        }

        private static string QuoteArgument(string value)
        {
            // Removes every double quote and any trailing backslashes before wrapping the value in
            // quotes, because under Windows argument parsing a trailing backslash would escape the
            // closing quote. For example, a"b\ becomes "ab", and null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
        }

        private static bool TryGetCableNames(out List<string> cableNames)
        {
            try
            {
                cableNames = new List<string>(InitialCapacity);

                if (System.IO.File.Exists(ProgrammerPath) == false)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                string text;

                using (Process process = new Process())
                {
                    ProcessStartInfo startInfo = process.StartInfo;
                    startInfo.FileName = ProgrammerPath;
                    startInfo.Arguments = "-l";
                    // The listing runs from the executable directory, not from a file's folder.
                    startInfo.WorkingDirectory = PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                    // Standard error is drained asynchronously into a handler that discards it
                    // while ReadToEnd reads standard output, so a full error pipe cannot stall the
                    // child while this thread waits on output.
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    process.BeginErrorReadLine();
                    // ReadToEnd returns only when the child closes its output, so the bounded
                    // WaitForExit that follows has its result ignored.
                    text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }

                using (StringReader stringReader = new StringReader(text))
                {
                    string text2;
                    while ((text2 = stringReader.ReadLine()) != null)
                    {
                        // Each line is checked on its own; lines without the marker text are
                        // skipped.
                        ParseCableLine(text2, cableNames);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                cableNames = null;
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not read cable names with: {0}", ex.Message);
                return false;
            }
        }

        private static bool TryGetDeviceNames(string cableName, out List<string> deviceNames)
        {
            try
            {
                // Unlike TryGetCableNames, this method starts the parse state at FindingCable and
                // stops reading lines once ParseDeviceLine sets Done.
                deviceNames = new List<string>(2);

                if (System.IO.File.Exists(ProgrammerPath) == false)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                string text;

                using (Process process = new Process())
                {
                    ProcessStartInfo startInfo = process.StartInfo;
                    startInfo.FileName = ProgrammerPath;
                    startInfo.Arguments = "-c " + QuoteArgument(cableName) + " -a";
                    startInfo.WorkingDirectory = PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory;
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardOutput = true;
                    startInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    process.BeginErrorReadLine();
                    text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }

                using (StringReader stringReader = new StringReader(text))
                {
                    UsbBlasterDriver.ParseState state = UsbBlasterDriver.ParseState.FindingCable;
                    string text2;
                    while ((text2 = stringReader.ReadLine()) != null)
                    {
                        ParseDeviceLine(cableName, ref state, text2, deviceNames);
                        if (state == UsbBlasterDriver.ParseState.Done)
                        {
                            break;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                deviceNames = null;
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        private static void ParseCableLine(string line, List<string> cableNames)
        {
            if (line.Contains("USB-Blaster"))
            {
                // Drops the first three characters, so a line "1) name" yields "name".
                string text = line.Substring(3);
                Trace.TraceEvent(TraceEventType.Information, 0, "Found cable '{0}'",
                    text);
                cableNames.Add(text);
            }
        }

        private static void ParseDeviceLine(string cableName, ref UsbBlasterDriver.ParseState state,
            string line, List<string> deviceNames)
        {
            // Blank lines are skipped in every state, so they neither end the list nor count as
            // devices.
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            UsbBlasterDriver.ParseState currentState = state;
            // FindingCable looks for the cable's header line, ReadingDevices parses device lines,
            // and Done or any other state does nothing.
            if (currentState != UsbBlasterDriver.ParseState.FindingCable)
            {
                if (currentState != UsbBlasterDriver.ParseState.ReadingDevices)
                {
                    if (currentState != UsbBlasterDriver.ParseState.Done)
                    {
                        return;
                    }
                }
                else if (line.Contains("Info") ||
                         line.Contains("Unable to read device chain"))
                {
                    // An Info line or a chain-read failure ends the list without error and keeps
                    // the devices found so far.
                    state = UsbBlasterDriver.ParseState.Done;
                    return;
                }
                else
                {
                    if (line.Contains("Error") || line.Contains("Unable to lock chain"))
                    {
                        // Thrown here and caught in TryGetDeviceNames, which then reports false
                        // with a null list.
                        throw new CableException("Error while parsing device names.");
                    }

                    // Device lines must start with a space; the first line that does not ends the
                    // list.
                    if (!line.StartsWith(" "))
                    {
                        state = UsbBlasterDriver.ParseState.Done;
                        return;
                    }

                    // Splits on whitespace and drops empty parts; for "  ID1   DeviceA" the parts
                    // are "ID1" and "DeviceA".
                    string[] array =
                        line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
                    // Any line that does not split into exactly two parts ends the list, and the
                    // second part is taken as the device name.
                    if (array.Length != 2)
                    {
                        state = UsbBlasterDriver.ParseState.Done;
                        return;
                    }

                    string text = array[1];
                    Trace.TraceEvent(TraceEventType.Information, 0,
                        "Found device '{0}'", text);
                    deviceNames.Add(text);
                }
            }
            else if (line.Contains(cableName))
            {
                // The first line that contains the cable name switches to reading devices; that
                // line itself is not parsed as a device.
                state = UsbBlasterDriver.ParseState.ReadingDevices;
                return;
            }
        }

        /// <summary>
        /// Error output from the programmer is read but discarded.
        /// </summary>
        private static void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Carried by ref across ParseDeviceLine calls, moving only forward from FindingCable
        /// through ReadingDevices to Done.
        /// </summary>
        private enum ParseState
        {
            FindingCable,

            ReadingDevices,

            Done
        }
    }
}
