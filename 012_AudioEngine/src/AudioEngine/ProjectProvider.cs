/*
 * Drives an external Altera programmer executable at a fixed path, and sends three small control
 * messages over a DSP connection. CleanAspect builds a map from cable name to device names. It
 * runs the programmer once with "-l" to list cables, then once per cable with "-c <cable> -a",
 * parsing each captured standard output line by line. SortVector runs the programmer to write a
 * firmware file through a named cable and reports success from its exit code. Every public method
 * is static, and each message sender blocks the calling thread for two seconds after sending.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace AudioEngine
{
    internal sealed class UsbBlasterDriver
    {
        #region Private Fields

        private const string AlteraProgrammerExe = @"C:\altera\qprogrammer\bin\quartus_pgm.exe";
        /// <summary>
        /// Only the starting capacity of the lists and dictionary; more cables than this simply
        /// grow the collections.
        /// </summary>
        private const int InitialCableCapacity = 8;

        #endregion

        #region Constructors

        public UsbBlasterDriver()
        {
        }

        #endregion

        #region Data Members

        private static readonly SeverityTraceSource SeveritySrc = new SeverityTraceSource("UsbBlasterDriver");

        #endregion

        #region Public Methods

        public static bool CleanAspect(out Dictionary<string, List<string>> cableDevices)
        {
            try
            {
                // Created before any step can fail, so a false return from a failed listing or
                // device read leaves the map empty or partly filled, not null. Only an exception
                // sets it to null.
                cableDevices = new Dictionary<string, List<string>>(InitialCableCapacity);
                List<string> cableNames;
                if (!ReadCableNames(out cableNames))
                {
                    return false;
                }

                foreach (string cableName in cableNames)
                {
                    List<string> deviceNames;
                    if (!ReadDeviceNames(cableName, out deviceNames))
                    {
                        return false;
                    }
                    // Add throws if the listing reports the same cable name twice; the catch below
                    // turns that into a false return with a null map.
                    cableDevices.Add(cableName, deviceNames);
                }
                return true;
            }
            catch (Exception ex)
            {
                cableDevices = null;
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Could not read USB Blaster info with: {0}", ex.Message);
                return false;
            }
        }

        public static bool SortVector(string cableName, string firmwareFilePath)
        {
            try
            {
                if (!File.Exists(AlteraProgrammerExe))
                {
                    SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Altera programmer exe missing");
                    return false;
                }
                // The working directory is set to the firmware file's folder, so only the file
                // name goes on the command line. For example, "D:\fw\image.pof" runs in "D:\fw"
                // with the argument "image.pof".
                string firmwareDirectory = Path.GetDirectoryName(firmwareFilePath);
                string firmwareFileName = Path.GetFileName(firmwareFilePath);

                int exitCode;
                using (var process = new Process())
                {
                    process.StartInfo.FileName = AlteraProgrammerExe;
                    process.StartInfo.Arguments = string.Format(@"-c {0} {1}", QuoteArgument(cableName), QuoteArgument(firmwareFileName));
                    process.StartInfo.WorkingDirectory = firmwareDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = false;
                    process.Start();
                    // Output is not redirected and the wait has no timeout, so this call blocks
                    // for as long as the programmer runs.
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
                // A fixed five-second pause follows every completed run, whether it succeeded or
                // not; only exit code zero counts as success.
                Thread.Sleep(5000);
                return exitCode == 0;
            }
            catch (Exception ex)
            {
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Update firmware failed with: {0}", ex.Message);
                return false;
            }
        }

        public static void DisposeGroup(Connection connection, bool downloading)
        {
            // Message type 30 carries a single bool. The fixed two-second sleep after sending also
            // applies to the type 31 and 32 senders below.
            TxMessage message = TxMessage.Allocate(30, 128);
            message.AddBool(downloading);
            connection.SendMessage(message, false);
            Thread.Sleep(2000);
        }

        public static void QuoteActivity(Connection connection, bool firstValue, bool secondValue)
        {
            TxMessage message = TxMessage.Allocate(31, 128);
            message.AddBool(firstValue);
            message.AddBool(secondValue);
            connection.SendMessage(message, false);
            Thread.Sleep(2000);
        }

        public static void DisposeStream(Connection connection, bool firstValue, bool secondValue)
        {
            TxMessage message = TxMessage.Allocate(32, 128);
            message.AddBool(firstValue);
            message.AddBool(secondValue);
            connection.SendMessage(message, false);
            Thread.Sleep(2000);
        }

        #endregion

        #region Private Methods

        private static bool ReadCableNames(out List<string> cableNames)
        {
            try
            {
                // The list exists before the executable check, so a missing executable returns
                // false with an empty list rather than null.
                cableNames = new List<string>(InitialCableCapacity);
                if (!File.Exists(AlteraProgrammerExe))
                {
                    SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Altera programmer exe missing");
                    return false;
                }
                string output;
                using (var process = new Process())
                {
                    process.StartInfo.FileName = AlteraProgrammerExe;
                    process.StartInfo.Arguments = "-l";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    // Standard error is redirected and drained asynchronously into a handler that
                    // discards it, while standard output is read synchronously. Reading both keeps
                    // the child from stalling on a full error pipe.
                    process.ErrorDataReceived += OnErrorDataReceived;
                    process.Start();
                    process.BeginErrorReadLine();
                    output = process.StandardOutput.ReadToEnd();
                    // ReadToEnd has already returned once standard output closed. The result of
                    // the timed wait is not checked, and parsing goes ahead on whatever was
                    // captured.
                    process.WaitForExit(5000);
                }
                using (var reader = new StringReader(output))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        ParseCableLine(line, cableNames);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                cableNames = null;
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Could not read cable names with: {0}", ex.Message);
                return false;
            }
        }

        private static bool ReadDeviceNames(string cableName, out List<string> deviceNames)
        {
            try
            {
                deviceNames = new List<string>(2);
                if (!File.Exists(AlteraProgrammerExe))
                {
                    SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Altera programmer exe missing");
                    return false;
                }
                string output;
                using (var process = new Process())
                {
                    process.StartInfo.FileName = AlteraProgrammerExe;
                    // The cable name goes through QuoteArgument, so a name containing spaces stays
                    // a single argument.
                    process.StartInfo.Arguments = string.Format("-c {0} -a", QuoteArgument(cableName));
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
                using (var reader = new StringReader(output))
                {
                    var state = ParseState.Searching;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        ParseDeviceLine(cableName, ref state, line, deviceNames);
                        // Parsing stops at the first line that sets Done, so later sections of the
                        // output are never examined.
                        if (state == ParseState.Done)
                            break;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                deviceNames = null;
                SeveritySrc.TraceEvent(TraceEventType.Error, 0, @"Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        private static void ParseCableLine(string line, List<string> cableNames)
        {
            var cableType = "USB-Blaster";
            if (line.Contains(cableType))
            {
                // Drops the first three characters of a matching line, so "1) USB-Blaster [USB-0]"
                // gives "USB-Blaster [USB-0]". Only lines containing "USB-Blaster" are kept.
                string cableName = line.Substring(3);
                SeveritySrc.TraceEvent(TraceEventType.Information, 0, @"Found cable '{0}'", cableName);
                cableNames.Add(cableName);
            }
        }

        private static void ParseDeviceLine(string cableName, ref ParseState state, string line, List<string> deviceNames)
        {
            // Blank lines are skipped in every state, so they neither start nor end the device
            // section.
            if (string.IsNullOrEmpty(line))
                return;
            switch (state)
            {
                case ParseState.Searching:
                    if (line.Contains(cableName))
                    {
                        state = ParseState.ReadingDevices;
                    }
                    break;
                case ParseState.ReadingDevices:
                    // The checks run in this order, so a line containing both "Info" and "Error"
                    // ends parsing rather than throwing.
                    if (line.Contains("Info") || line.Contains("Unable to read device chain"))
                    {
                        state = ParseState.Done;
                    }
                    else if (line.Contains("Error") || line.Contains("Unable to lock chain"))
                    {
                        // ReadDeviceNames catches this, logs it and returns false with a null
                        // list.
                        throw new CableException("Error while parsing device names.");
                    }
                    else if (!line.StartsWith(" "))
                    {
                        // Device lines are expected to be indented; the first unindented line ends
                        // the section.
                        state = ParseState.Done;
                    }
                    else
                    {
                        // A null separator splits on any whitespace, so "  0001  DEVA" gives
                        // ["0001", "DEVA"] and "DEVA" is recorded. Any other token count ends the
                        // section.
                        string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 2)
                        {
                            state = ParseState.Done;
                        }
                        else
                        {
                            string deviceName = parts[1];
                            SeveritySrc.TraceEvent(TraceEventType.Information, 0, @"Found device '{0}'", deviceName);
                            deviceNames.Add(deviceName);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        private static void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Standard error output is ignored
        }

        private static string QuoteArgument(string value)
        {
            // Follows the Windows command-line escaping rules: backslashes directly before a quote
            // are doubled and the quote is escaped, so x\"y becomes x\\\"y.
            string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so they do not escape the closing quote added next;
            // C:\fw\ becomes "C:\fw\\". A null value becomes an empty quoted argument.
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        #endregion

        #region Nested types

        private enum ParseState
        {
            Searching,
            ReadingDevices,
            Done,
        }

        #endregion
    }
}
