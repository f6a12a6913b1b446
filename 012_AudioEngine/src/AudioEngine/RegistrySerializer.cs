using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Provide functions to query USB Blaster devices and perform firmware actions
    /// </summary>
    internal sealed class RegistrySerializer
    {
        // Trace source for this driver
        private static readonly SeverityTraceSource traceSource =
                new SeverityTraceSource("UsbBlasterDriver");

        // Path of quartus programmer
        private const string QuartusProgrammerPath = @"C:\altera\qprogrammer\bin\quartus_pgm.exe";

        // Expected maximum number of attached USB Blasters
        private const int MaxNumUsbBlasters = 8;

        /// <summary>
        /// Query all attached USB Blasters
        /// </summary>
        /// <param name="usbBlasters">USB blasters with device Ids</param>
        /// <returns>Indicates if the operation was successful</returns>
        public static bool LoadCondition(out Dictionary<string, List<string>> usbBlasters)
        {
            // Any exception from the queries is caught below, so callers only ever see a false
            // result and a null dictionary.
            try
            {
                // Capacity is only a hint; more than eight cables still work, the dictionary just
                // grows.
                usbBlasters = new Dictionary<string, List<string>>(MaxNumUsbBlasters);

                // find the usb blasters
                List<string> cuNamePane;
                // If the programmer exe is missing or the cable listing throws, no partial result
                // is returned.
                if (!QueryCableNames(out cuNamePane))
                {
                    return false;
                }

                // Find the list of 'device in the chain' attached to each active usb blaster
                foreach (string cable in cuNamePane)
                {
                    List<string> deviceIdPane;
                    // A failure on any single cable fails the whole query, even if earlier cables
                    // were read.
                    if (!QueryDevices(cable, out deviceIdPane))
                    {
                        return false;
                    }

                    // Add throws on a duplicate key, so two identical cable names make the catch
                    // block return false.
                    usbBlasters.Add(cable, deviceIdPane);
                }

                // Zero cables found still counts as success, with an empty dictionary.
                return true;
            }
            catch (Exception e)
            {
                // The out parameter must be assigned on every path, so the catch sets it to null.
                usbBlasters = null;
                traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "Could not read USB Blaster info with: {0}",
                    e.Message);

                return false;
            }

        }

        /// <summary>
        /// Check that the programmer exists and issue firmware update command
        /// </summary>
        /// <param name="cableName">USB blaster cable name</param>
        /// <param name="firmwarePath">file path to firmware</param>
        /// <returns>Indicates if successful</returns>
        public static bool FormatLine(string cableName, string firmwarePath)
        {
            // Returns true only when the programmer ran and exited with code 0.
            try
            {
                // first check that exe file exists
                if (!File.Exists(QuartusProgrammerPath))
                {
                    traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "Altera programmer exe missing");
                    
                    return false;
                }

                // The programmer runs in the firmware's own folder and gets just the file name, so
                // the path must contain a directory part.
                string exeDir = Path.GetDirectoryName(firmwarePath);
                string exeName = Path.GetFileName(firmwarePath);
                int exitCode;

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = QuartusProgrammerPath;
                    // Quotes are stripped from the cable name so it cannot close its quoted
                    // argument early.
                    process.StartInfo.Arguments = string.Format("-c \"{0}\" \"{1}\"", StripQuotes(cableName), exeName);
                    process.StartInfo.WorkingDirectory = exeDir;
                    // UseShellExecute must be false to run the exe directly with its own working
                    // directory and argument string.
                    process.StartInfo.UseShellExecute = false;
                    // Output is not redirected, so there are no pipe buffers to fill and block the
                    // wait.
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = false;

                    // Start the process
                    process.Start();

                    // Wait until the Quartus programmer terminates
                    process.WaitForExit();
                    // ExitCode is read inside the using block because it is unavailable once the
                    // Process is disposed.
                    exitCode = process.ExitCode;
                }

                // Provide enough time for certain driver version to activate new firmware
                Thread.Sleep(5000);

                // The 5 second pause happens whatever the exit code, so every call costs at least
                // 5 seconds.
                return (exitCode == 0);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "Update firmware failed with: {0}",
                    e.Message);
            }
            // Reached only after an exception has been traced.
            return false;
        }

        /// <summary>
        /// Tell the tree to check selected node
        /// </summary>
        /// <param name="connection">USB blaster connection</param>
        /// <param name="selected">selected</param>
        public static void CheckMenu(Connection connection, bool selected)
        {
            // Message 30 carries one bool: the selected flag.
            TxMessage updateRequestMsg = TxMessage.Allocate(30, 128);
            updateRequestMsg.AddBool(selected);

            // Sent without waiting for a reply, so the fixed sleep below is the only pacing.
            connection.SendMessage(updateRequestMsg, false);

            // Need to delay the send of another message because the tree populates
            // itself upon receiving this message and the tree needs time to update
            // itself before the next memory read/write command is received
            // Unfortunately, there is no feedback from the UI to confirm that the 
            // tree is populated.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Tell the tree view to toggle the state of the selected node
        /// </summary>
        /// <param name="connection">USB blaster connection</param>
        /// <param name="expand">Should node be collapsed or expanded</param>
        /// <param name="toggle">Is an expand/collapse required</param>
        public static void NavigateLine(Connection connection, bool expand, bool toggle)
        {
            // Message 31 carries two bools in this order: expand, then toggle.
            TxMessage nodeToggleMessage = TxMessage.Allocate(31, 128);
            nodeToggleMessage.AddBool(expand);
            nodeToggleMessage.AddBool(toggle);

            connection.SendMessage(nodeToggleMessage, false);

            // Need to delay the send of another message because the tree populates
            // itself upon receiving this message and the tree needs time to update
            // itself before the next memory read/write command is received
            // Unfortunately, there is no feedback from the UI to confirm that the 
            // tree is populated.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Sets the selected tree node and scrolls to it
        /// </summary>
        /// <param name="connection">USB blaster connection</param>
        /// <param name="expand">Should node be collapsed or expanded</param>
        /// <param name="toggle">Is an expand/collapse required</param>
        public static void CheckSelection(Connection connection, bool expand, bool toggle)
        {
            // Message 32 has the same payload layout as message 31: expand, then toggle.
            TxMessage nodeToggleMessage = TxMessage.Allocate(32, 128);
            nodeToggleMessage.AddBool(expand);
            nodeToggleMessage.AddBool(toggle);

            connection.SendMessage(nodeToggleMessage, false);

            // Need to delay the send of another message because the tree populates
            // itself upon receiving this message and the tree needs time to update
            // itself before the next memory read/write command is received
            // Unfortunately, there is no feedback from the UI to confirm that the 
            // tree is populated.
            Thread.Sleep(2000);
        }

        /// <summary>
        /// Query USB Blasters
        /// </summary>
        /// <param name="cableNames">Cable names list</param>
        /// <returns>Success/Failure flag</returns>
        private static bool QueryCableNames(out List<string> cableNames)
        {
            // Runs "quartus_pgm -l" and keeps every stdout line that names a USB-Blaster.
            try
            {
                // Returns true even when no cable lines are found, leaving the list empty.
                cableNames = new List<string>(MaxNumUsbBlasters);

                // Need to find the file on the filesystem before we can make a call to it
                if (!File.Exists(QuartusProgrammerPath))
                {
                    traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "Altera programmer exe missing");

                    return false;
                }

                // Use Altera's quartus_pgm tool to find all USB Blaster cables
                string stdOut;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = QuartusProgrammerPath;
                    process.StartInfo.Arguments = "-l";
                    // The working directory is the engine's own folder, since listing cables needs
                    // no firmware file.
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    // Stderr gets an empty handler and is read asynchronously only so its pipe
                    // keeps draining.
                    process.ErrorDataReceived += OnErrorDataReceived;

                    // Start the process
                    process.Start();

                    // Renable error data received event
                    process.BeginErrorReadLine();

                    // Scrape all output before exiting
                    stdOut = process.StandardOutput.ReadToEnd();

                    // Wait for Altera to exit
                    process.WaitForExit(5 * 1000);

                }

                // Get the contents of stdout
                using (StringReader reader = new StringReader(stdOut))
                {
                    // Stdout is read fully before the wait, because waiting first could deadlock
                    // on a full pipe.
                    string line;
                    // Every line is passed to ParseCableLine, which ignores lines without
                    // "USB-Blaster".
                    while ((line = reader.ReadLine()) != null)
                    {
                        ParseCableLine(line, cableNames);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Assigned again here because an exception can occur before or after the first
                // assignment.
                cableNames = null;
                traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "Could not read cable names with: {0}",
                    e.Message);

                return false;
            }
        }

        /// <summary>
        /// Query devices attached to a certain USBB
        /// </summary>
        /// <param name="cableName">Cable name</param>
        /// <param name="deviceIds">output device Ids</param>
        /// <returns>Indicates if the operation is successful</returns>
        private static bool QueryDevices(string cableName, out List<string> deviceIds)
        {
            // Runs "quartus_pgm -c <cable> -a" and collects the device IDs that follow that
            // cable's header line.
            try
            {
                // Capacity of two is only a hint; longer chains grow the list.
                deviceIds = new List<string>(2);
                if (!File.Exists(QuartusProgrammerPath))
                {
                    traceSource.TraceEvent(TraceEventType.Error,
                        0,
                        "Altera programmer exe missing");

                    return false;
                }

                // Use Altera's quartus_pgm tool to find all devices in the chain attached to a certain usb blaster
                string stdOut;
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = QuartusProgrammerPath;
                    // Quotes are stripped as in FormatLine; the cable name passed to the parser is
                    // the original, unstripped one.
                    process.StartInfo.Arguments = string.Format("-c \"{0}\" -a", StripQuotes(cableName));
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    // Stderr is drained and discarded, as in QueryCableNames.
                    process.ErrorDataReceived += OnErrorDataReceived;

                    // Start the process
                    process.Start();

                    // Renable error data received event
                    process.BeginErrorReadLine();

                    // Scrape all output before exiting
                    stdOut = process.StandardOutput.ReadToEnd();

                    // The wait returns after at most 5 seconds; its result is not checked, and
                    // stdout is already complete by then.
                    process.WaitForExit(5 * 1000);
                }

                // Parse stdout to get the device type ids
                using (StringReader reader = new StringReader(stdOut))
                {
                    // Parsing starts at FindCable, so lines before the cable's own header are
                    // skipped.
                    ParseState parseState = ParseState.FindCable;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        ParseDeviceLine(cableName, ref parseState, line, deviceIds);
                        if (parseState == ParseState.Done)
                        {
                            // Lines after the cable's device block are not read.
                            break;
                        }
                    }
                }

                // A cable header that is never found still succeeds, with an empty list.
                return true;
            }
            catch (Exception e)
            {
                // An "Error" line in the device block throws and lands here.
                deviceIds = null;
                traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "Could not read devices on cable with: {0}",
                    e.Message);

                return false;
            }
        }

        // Remove quotes so a value cannot break out of its quoted argument
        private static string StripQuotes(string value)
        {
            // Null passes through unchanged; otherwise all double quotes are removed.
            return value == null ? null : value.Replace("\"", string.Empty);
        }

        /// <summary>
        /// Find all lines containing 'USB-Blaster'
        /// Example: USB-Blaster [USB-1]
        /// </summary>
        /// <param name="line">content of a line to scan</param>
        /// <param name="cableNames">output array of cable names</param>
        private static void ParseCableLine(string line, List<string> cableNames)
        {
            // Matches the text anywhere in the line, with a case-sensitive search.
            if (line.Contains("USB-Blaster"))
            {
                // strip off the first three characters in front of the cable name
                string cableName = line.Substring(3);

                traceSource.TraceEvent(TraceEventType.Information,
                    0,
                    "Found cable '{0}'",
                    cableName);

                // The stored name is the line after its first three characters, e.g. "1)
                // USB-Blaster [USB-1]" gives "USB-Blaster [USB-1]"; a matching line shorter than
                // three characters would throw in Substring.
                cableNames.Add(cableName);
            }
        }

        /// <summary>
        /// Strip out device Ids
        /// </summary>
        /// <param name="cableName">USB blaster of interest</param>
        /// <param name="parseState">meta-state to create context</param>
        /// <param name="line">stdout line</param>
        /// <param name="deviceIds">list to add device ids to</param>
        private static void ParseDeviceLine(string cableName, ref ParseState parseState, string line, List<string> deviceIds)
        {
            // Empty lines are always allowed
            if (string.IsNullOrEmpty(line))
            {
                // Empty lines neither end a state nor add a device, so blank gaps inside the block
                // are skipped.
                return;
            }

            switch (parseState)
            {
                // Uses a substring match, so a cable name contained in another line also starts
                // the device block.
                case ParseState.FindCable:
                    // Look for the cable name to indicate which cable is about to be described
                    if (line.Contains(cableName))
                    {
                        // The header line itself is not parsed as a device.
                        parseState = ParseState.ReadDevices;
                    }
                    return;

                // Checked in order: end markers first, then errors, then device lines.
                case ParseState.ReadDevices:
                    // Check for an error message or info
                    if (line.Contains("Info") || line.Contains("Unable to read device chain"))
                    {
                        // A line containing "Info" ends the block before it is checked for
                        // "Error".
                        parseState = ParseState.Done;
                    }
                    else if (line.Contains("Error") || line.Contains("Unable to lock chain"))
                    {
                        // The exception aborts the whole device query through its catch block.
                        throw new AssistantFactory("Error while parsing device names.");
                    }
                    else
                    {
                        // Also, immediately switch to this state if the line doesn't start with a space
                        if (!line.StartsWith(" "))
                        {
                            // Device lines are indented, so the first unindented line ends the
                            // block.
                            parseState = ParseState.Done;
                        }
                        else
                        {
                            // A null separator splits on any whitespace; empty entries are removed
                            // so repeated spaces do not create tokens.
                            string[] tokens = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                            // Only lines with exactly two tokens count as devices; any other shape
                            // ends the block.
                            if (tokens.Length != 2)
                            {
                                parseState = ParseState.Done;
                                return;
                            }

                            // Take the ID field from the second token
                            string deviceId = tokens[1];

                            traceSource.TraceEvent(TraceEventType.Information,
                                0,
                                "Found device '{0}'",
                                deviceId);

                            // The ID is the second token, e.g. "  020F30DD   EP3C..." gives
                            // "EP3C...".
                            deviceIds.Add(deviceId);
                        }
                    }
                    return;
                
                case ParseState.Done:
                    // Nothing left to do at this point
                    return;
                
                // Unreachable for the three defined states.
                default:
                    return;
            }
        }

        #region Process delegates
        /// <summary>
        /// Empty on purpose: it exists only so BeginErrorReadLine has a handler while stderr is
        /// drained.
        /// </summary>
        private static void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {}
        #endregion // Process delegates

        #region State machine definitions
        /// <summary>
        /// Only moves forward: FindCable, then ReadDevices, then Done.
        /// </summary>
        private enum ParseState
        {
            FindCable,
            ReadDevices,
            Done,
        }
        #endregion
    }
}
