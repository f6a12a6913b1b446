/*
 * Discovers programming cables and the devices on each by running an external programmer
 * executable and parsing its standard output, programs a file through a named cable with the same
 * executable, and sends three flag commands to a DSP connection. CopyResource first lists cable
 * names, then queries each cable for its device chain, building a map from cable name to device
 * names; it fails as a whole if any step fails. CheckPath runs the programmer on one file and
 * reports success from its exit code. Each command sender pauses the calling thread for two
 * seconds after sending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    ///     Update Dsp Firmware
    /// </summary>
    internal sealed class IconToken
    {
        private enum ParsingState
        {
            SearchingCable,
            ReadingDevices,
            Done
        }

        //-----------------------------------------------------------------------------

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("UsbBlasterDriver");

        // Path to Altera exe that configures the Dsp according to Altera's internal jtag protocol
        private const string AlteraProgram =
            "C:\\altera\\qprogrammer\\bin\\quartus_pgm.exe";

        /// <summary>
        /// Only an initial capacity; more cables than this are still added.
        /// </summary>
        private const int MaxCables = 8;

        /// <summary>
        ///     Get USB cable names and chain devices
        /// </summary>
        public static bool CopyResource(out Dictionary<string, List<string>> cables)
        {
            try
            {
                // On a false result from either helper this partly filled dictionary is what the
                // caller receives; only an exception sets it to null.
                cables = new Dictionary<string, List<string>>(MaxCables);
                List<string> names;
                if (!ReadCableNames(out names))
                    return false;
                foreach (var name in names)
                {
                    List<string> devnames;
                    if (!ReadDeviceNames(name, out devnames))
                        return false;

                    cables.Add(name, devnames);
                }

                return true;
            }
            catch (Exception ex)
            {
                cables = null;
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Could not read USB Blaster info with: {0}", ex.Message);
                return false;
            }
        }

        public static bool CheckPath(string cableName, string sofFilePath)
        {
            try
            {
                // Checked before starting, so a missing executable is logged and returns false
                // rather than failing inside Start.
                if (!File.Exists(AlteraProgram))
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                // The working directory is set to the file's folder and only the file name is
                // passed, so the directory part never appears in the argument string.
                var exedirectory = Path.GetDirectoryName(sofFilePath);
                var sofpath = Path.GetFileName(sofFilePath);
                int exitcode;

                using (var programmer = new Process())
                {
                    programmer.StartInfo.FileName = AlteraProgram;
                    // Both values are wrapped in quotes with inner quotes backslash-escaped; a
                    // null cable name becomes an empty quoted argument.
                    programmer.StartInfo.Arguments = "-c \"" + EscapeQuotes(cableName) + "\" \"" + EscapeQuotes(sofpath) + "\"";
                    programmer.StartInfo.WorkingDirectory = exedirectory;
                    programmer.StartInfo.UseShellExecute = false;
                    programmer.StartInfo.RedirectStandardOutput = false;
                    programmer.StartInfo.RedirectStandardError = false;
                    programmer.Start();
                    // Waits with no timeout, so a hung programmer blocks this call indefinitely.
                    programmer.WaitForExit();
                    exitcode = programmer.ExitCode;
                }

                // A fixed five-second pause follows every run, successful or not; only exit code
                // zero counts as success.
                Thread.Sleep(5000);
                return exitcode == 0;
            }
            catch (Exception ex)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Update firmware failed with: {0}", ex.Message);
                return false;
            }
        }

        public static void ExtractComponent(Connection connection, bool value)
        {
            // Writes one boolean into a 128-byte command and sends it; the two-second sleep then
            // blocks the caller.
            var offlineLength = TxMessage.Allocate(30, 128);
            offlineLength.AddBool(value);
            connection.SendMessage(offlineLength, false);
            Thread.Sleep(2000);
        }

        public static void ListProcess(Connection connection, bool first, bool second)
        {
            // Same pattern as ExtractComponent, with the two booleans written in argument order.
            var message = TxMessage.Allocate(31, 128);
            message.AddBool(first);
            message.AddBool(second);
            connection.SendMessage(message, false);
            Thread.Sleep(2000);
        }

        public static void JoinVector(Connection connection, bool first, bool second)
        {
            var message = TxMessage.Allocate(32, 128);
            message.AddBool(first);
            message.AddBool(second);
            connection.SendMessage(message, false);
            Thread.Sleep(2000);
        }

        private static string EscapeQuotes(string value)
        {
            // Escapes only double quotes; every other character passes through unchanged.
            return value == null ? null : value.Replace("\"", "\\\"");
        }

        private static bool ReadCableNames(out List<string> cableNames)
        {
            try
            {
                cableNames = new List<string>(MaxCables);
                if (!File.Exists(AlteraProgram))
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                string stdout;

                using (var programmer = new Process())
                {
                    programmer.StartInfo.FileName = AlteraProgram;
                    programmer.StartInfo.Arguments = "-l";
                    programmer.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    programmer.StartInfo.UseShellExecute = false;
                    programmer.StartInfo.RedirectStandardOutput = true;
                    programmer.StartInfo.RedirectStandardError = true;
                    // Standard error is redirected and drained asynchronously into an empty
                    // handler so a full error pipe cannot stall the process while standard output
                    // is read to its end.
                    programmer.ErrorDataReceived += IgnoreErrorData;

                    programmer.Start();
                    programmer.BeginErrorReadLine();
                    stdout = programmer.StandardOutput.ReadToEnd();
                    // Output has already been read to its end here, so the five-second limit only
                    // bounds waiting for the process to exit.
                    programmer.WaitForExit(5000);
                }

                // Every output line is offered to ParseCableLine; lines without the cable marker
                // are skipped.
                using (var sr = new StringReader(stdout))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                        ParseCableLine(line, cableNames);
                }

                return true;
            }
            catch (Exception ex)
            {
                cableNames = null;
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Could not read cable names with: {0}", ex.Message);
                return false;
            }
        }

        private static bool ReadDeviceNames(string cableName, out List<string> deviceNames)
        {
            try
            {
                // Capacity of two is only a starting size.
                deviceNames = new List<string>(2);
                if (!File.Exists(AlteraProgram))
                {
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "Altera programmer exe missing");
                    return false;
                }

                string stdout;

                using (var programmer = new Process())
                {
                    programmer.StartInfo.FileName = AlteraProgram;
                    // Asks the programmer for the device chain on the one quoted cable.
                    programmer.StartInfo.Arguments = "-c \"" + EscapeQuotes(cableName) + "\" -a";
                    programmer.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    programmer.StartInfo.UseShellExecute = false;
                    programmer.StartInfo.RedirectStandardOutput = true;
                    programmer.StartInfo.RedirectStandardError = true;
                    programmer.ErrorDataReceived += IgnoreErrorData;

                    programmer.Start();
                    programmer.BeginErrorReadLine();
                    stdout = programmer.StandardOutput.ReadToEnd();
                    programmer.WaitForExit(5000);
                }

                using (var sr = new StringReader(stdout))
                {
                    // Starts by looking for the cable's own line; device lines only count after
                    // it.
                    var parsingstate = ParsingState.SearchingCable;
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        // A parse error throws and is caught below, giving false and a null list;
                        // if the cable line never appears the result is true with an empty list.
                        ParseDeviceLine(cableName, ref parsingstate, line, deviceNames);
                        if (parsingstate == ParsingState.Done)
                            break; // We reach this state when we have successfully found devices on the chain
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                deviceNames = null;
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        private static void ParseCableLine(string line, List<string> cableNames)
        {
            // Cable names are kept as the line minus its first three characters.
            if (line.Contains("USB-Blaster"))
            {
                var cablename = line.Substring(3);
                Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Found cable '{0}'", cablename);
                cableNames.Add(cablename);
            }
        }

        private static void ParseDeviceLine(string cableName, ref ParsingState state, string line,
            List<string> deviceNames)
        {
            // Blank lines are skipped in every state and never end the device list.
            if (string.IsNullOrEmpty(line))
                return;

            switch (state)
            {
                case ParsingState.SearchingCable:
                    if (line.Contains(cableName))
                        state = ParsingState.ReadingDevices;
                    break;
                case ParsingState.ReadingDevices:
                    // Informational or unreadable-chain lines end the list normally; error or
                    // lock-failure lines abort with WindowEventArgs, an IOException; any other
                    // line not starting with a space also ends the list.
                    if (line.Contains("Info") ||
                        line.Contains("Unable to read device chain"))
                        state = ParsingState.Done;
                    else if (line.Contains("Error") ||
                             line.Contains("Unable to lock chain"))
                        throw new WindowEventArgs("Error while parsing device names.");
                    else if (line.StartsWith(" "))
                    {
                        // Splits on whitespace; exactly two tokens are required and the second is
                        // the name, so "  1234ABCD  DEV1" gives "DEV1", while any other token
                        // count ends parsing.
                        var lines = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
                        if (lines.Length != 2)
                        {
                            state = ParsingState.Done;
                            return;
                        }
                        var devicename = lines[1];
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "Found device '{0}'", devicename);
                        deviceNames.Add(devicename);
                    }
                    else
                        state = ParsingState.Done;
                    break;
            }
        }

        /// <summary>
        /// Discards standard error lines; attaching it lets the asynchronous read consume them.
        /// </summary>
        private static void IgnoreErrorData(object sender, DataReceivedEventArgs e)
        {
        }
    }
}
