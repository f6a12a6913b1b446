/*
 * Runs the external programmer executable at ProgrammerExePath to find USB-Blaster cables and the
 * devices on each one, and to program a file through a chosen cable. GetUsbBlasterInfo runs the
 * list command and parses cable names from its output. It then runs the device query for each
 * cable and parses that output with the state machine in ParseDeviceLine. The query and update
 * methods catch exceptions and report failure by returning false. The SetEpld methods instead send
 * a message over a DSP Connection and block the caller for two seconds afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class UsbBlasterDriver
    {
        #region members

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("UsbBlasterDriver");
        private const string ProgrammerExePath = @"C:\altera\qprogrammer\bin\quartus_pgm.exe";
        /// <summary>
        /// Only the starting capacity; the collections grow past it.
        /// </summary>
        private const int InitialCapacity = 8;

        #endregion members

        #region constructor

        /// <summary>
        /// Every member is static, so an instance holds no state.
        /// </summary>
        public UsbBlasterDriver()
        {
        }

        #endregion

        #region main methods

        /// <summary>
        /// Stops at the first cable whose devices cannot be read and returns false with the cables
        /// read so far. An exception, such as a duplicate cable name rejected by Add, instead
        /// leaves the dictionary null.
        /// </summary>
        public static bool GetUsbBlasterInfo(out Dictionary<string, List<string>> devicesByCable)
        {
            try
            {
                devicesByCable = new Dictionary<string, List<string>>(InitialCapacity);
                List<string> cables;

                if (!GetCableNames(out cables))
                {
                    return false;
                }

                foreach (var cable in cables)
                {
                    List<string> chain;
                    if (!GetDevicesOnCable(cable, out chain))
                    {
                        return false;
                    }
                    devicesByCable.Add(cable, chain);
                }

                return true;
            }
            catch (Exception ex)
            {
                devicesByCable = null;
                Log.TraceEvent(TraceEventType.Error, 0, "Could not read USB Blaster info with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Passes only the file name and sets the working directory to the file's folder.
        /// WaitForExit has no timeout, so this blocks until the programmer ends, then waits five
        /// more seconds before treating exit code 0 as success.
        /// </summary>
        public static bool UpdateFirmware(string cableName, string programmerFilePath)
        {
            try
            {
                if (!File.Exists(ProgrammerExePath))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                var dir = Path.GetDirectoryName(programmerFilePath);
                var file = Path.GetFileName(programmerFilePath);

                int exitCode;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerExePath;
                    // For cable USB-Blaster [USB-0] and file a.pof the arguments are -c
                    // "USB-Blaster [USB-0]" "a.pof".
                    process.StartInfo.Arguments = "-c \"" + EscapeArgument(cableName) + "\" \"" + EscapeArgument(file) + "\"";
                    process.StartInfo.WorkingDirectory = dir;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = false;

                    process.Start();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                System.Threading.Thread.Sleep(5000);

                return exitCode == 0;
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Update firmware failed with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sends enable as the only field, then blocks the calling thread for two seconds.
        /// SetEpldReset and SetEpldLA follow the same pattern with two flags in the order given.
        /// </summary>
        public static void SetEpldSecurity(Connection connection, bool enable)
        {
            var message = TxMessage.Allocate(30, 128);
            message.AddBool(enable);

            connection.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        public static void SetEpldReset(Connection connection, bool firstFlag, bool secondFlag)
        {
            var message = TxMessage.Allocate(31, 128);
            message.AddBool(firstFlag);
            message.AddBool(secondFlag);

            connection.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        public static void SetEpldLA(Connection connection, bool firstFlag, bool secondFlag)
        {
            var message = TxMessage.Allocate(32, 128);
            message.AddBool(firstFlag);
            message.AddBool(secondFlag);

            connection.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        #endregion main methods

        #region helpers

        /// <summary>
        /// States of the device-list parser: wait for the line naming the cable, collect device
        /// lines, then stop.
        /// </summary>
        enum ParseState
        {
            SearchingCable,
            ReadingDevices,
            Finished
        }

        /// <summary>
        /// Removes double quotes so a value cannot close its quoted argument early; null becomes
        /// empty.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            return value == null ? string.Empty : value.Replace("\"", string.Empty);
        }

        /// <summary>
        /// Returns false with an empty list when the programmer is missing, and false with null
        /// when an exception occurs.
        /// </summary>
        private static bool GetCableNames(out List<string> cables)
        {
            try
            {
                cables = new List<string>(InitialCapacity);

                if (!File.Exists(ProgrammerExePath))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string output;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerExePath;
                    process.StartInfo.Arguments = "-l";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    // set up output redirection
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;

                    // Standard error is read asynchronously and thrown away by the empty handler,
                    // while standard output is read to its end. Reading both pipes keeps the child
                    // from blocking on a full one.
                    process.ErrorDataReceived += OnErrorDataReceived;

                    process.Start();

                    process.BeginErrorReadLine();
                    output = process.StandardOutput.ReadToEnd();
                    // ReadToEnd returns only once output closes, so this then waits at most five
                    // seconds for the process to exit.
                    process.WaitForExit(5000);
                }

                using (StringReader reader = new StringReader(output))
                {
                    while (true)
                    {
                        var text = reader.ReadLine();
                        if (text == null)
                        {
                            break;
                        }
                        // Every output line goes to the parser; only lines containing USB-Blaster
                        // are kept.
                        ParseCableLine(text, cables);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                cables = null;
                Log.TraceEvent(TraceEventType.Error, 0, "Could not read cable names with: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same process handling as GetCableNames, with -c, the cable name and -a. A
        /// CableException from the parser lands in the catch, so devices becomes null and false is
        /// returned.
        /// </summary>
        private static bool GetDevicesOnCable(string cableName, out List<string> devices)
        {
            try
            {
                devices = new List<string>(2);

                if (!File.Exists(ProgrammerExePath))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string output;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = ProgrammerExePath;
                    process.StartInfo.Arguments = "-c \"" + EscapeArgument(cableName) + "\" -a";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    // set up output redirection
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;

                    process.ErrorDataReceived += OnErrorDataReceived;

                    process.Start();

                    process.BeginErrorReadLine();
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }

                using (StringReader reader = new StringReader(output))
                {
                    var state = ParseState.SearchingCable;
                    while (true)
                    {
                        var text = reader.ReadLine();
                        if (text == null)
                        {
                            break;
                        }
                        ParseDeviceLine(cableName, ref state, text, devices);
                        // Lines after the end of the chain are not parsed.
                        if (state == ParseState.Finished)
                        {
                            break;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                devices = null;
                Log.TraceEvent(TraceEventType.Error, 0, "Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        private static void ParseCableLine(string line, List<string> cables)
        {
            if (line.Contains("USB-Blaster"))
            {
                var cableName = line.Substring(3);
                Log.TraceEvent(TraceEventType.Information, 0, "Found cable '{0}'", cableName);
                cables.Add(cableName);
            }
        }

        /// <summary>
        /// Blank lines are skipped in every state. While devices are read, the Info checks run
        /// before the Error checks, so a line containing both ends parsing instead of throwing.
        /// </summary>
        private static void ParseDeviceLine(string cableName, ref ParseState state, string line, List<string> devices)
        {
            if (string.IsNullOrEmpty(line))
            {
                return;
            }

            switch (state)
            {
                case ParseState.SearchingCable:
                    if (line.Contains(cableName))
                    {
                        state = ParseState.ReadingDevices;
                    }
                    break;
                case ParseState.ReadingDevices:
                    if (line.Contains("Info") || line.Contains("Unable to read device chain"))
                    {
                        state = ParseState.Finished;
                        break;
                    }

                    if (line.Contains("Error") || line.Contains("Unable to lock chain"))
                    {
                        throw new CableException("Error while parsing device names.");
                    }

                    // Device lines are indented, so the first line that is not indented ends the
                    // chain.
                    if (!line.StartsWith(" "))
                    {
                        state = ParseState.Finished;
                        break;
                    }

                    // An empty separator array splits on whitespace. A line such as "  1) DEVICE"
                    // gives two parts and DEVICE is kept; any other count ends parsing.
                    var parts = line.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length != 2)
                    {
                        state = ParseState.Finished;
                        break;
                    }

                    var deviceName = parts[1];
                    Log.TraceEvent(TraceEventType.Information, 0, "Found device '{0}'", deviceName);
                    devices.Add(deviceName);

                    break;
            }
        }

        #endregion helpers

        #region Event handlers

        /// <summary>
        /// Takes the error output and keeps none of it.
        /// </summary>
        private static void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        #endregion Event handlers
    }
}
