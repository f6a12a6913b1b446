/*
 * Holds three parts of the DSP update path. AssistantInfo writes the outer or tunnelled header in
 * front of a TxMessage payload on a TCP stream, and reads those headers back from an AspectToken.
 * DeviceDictionary runs an external programmer executable to list programmer cables, read the
 * devices on each cable's chain and program flash, and sends restart and flash connect or
 * disconnect messages to the DSP. SolutionOptions is an assigner function that copies the card
 * software file chosen by ListRegistry to the first removable drive and reports progress through
 * popup events.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik;

namespace AudioEngine
{
	/// Class with a collection of helper methods to frame the buffers that are passed between the GUI,
	///                                  the Hub and the DSP where required.
	internal static class AssistantInfo
	{
		public const int Success = 0;
		/// <summary>
		/// DeployMenu puts this value in the outer command slot. The real command number travels
		/// inside the tunnel header.
		/// </summary>
		public const int DummyCommand = -1;
		public const int InvalidCommand = -1;
		public const int HeaderSizeToHub = 8;
		private const int HeaderSizeFromHub = 8;
		private const int HeaderSizeToDsp = 12;
		private const int DspMessageTunnel = 2;
		/// <summary>
		/// This evaluates to 20, which equals HeaderSizeToHub plus HeaderSizeToDsp. That is the
		/// outer header plus the tunnel header that DeployMenu writes, so a header buffer of this
		/// size fits either form.
		/// </summary>
		public static readonly int MaxHeaderSize = Math.Max(HeaderSizeToHub, 20);

		/// <summary>
		/// Sets up the initial part of the buffer ready for download to the Hub.
		/// </summary>
		/// <param name="centerPos"></param>
		/// <param name="buffer"></param>
		/// <param name="writer"></param>
		/// <param name="message"></param>
		public static void ShowSymbol(System.Net.Sockets.TcpClient centerPos, byte[] buffer,
		                          System.IO.BinaryWriter writer, TxMessage message)
		{
			// Rewinding to 0 makes each call overwrite the previous header. The position after the
			// writes is then exactly this header's byte count.
			writer.BaseStream.Position = 0;
			writer.Write(message.CommandNum);
			writer.Write(message.Length);
			// The bytes sent come from buffer while the count comes from the writer position. The
			// caller's writer must therefore be backed by buffer.
			centerPos.GetStream().Write(buffer, 0, (int)writer.BaseStream.Position);
			centerPos.GetStream().Write(message.Buffer, 0, message.Length);
		}

            /// <summary>
            /// Sets up the initial part of the header with additional info required for tunnelled messages
            /// and copies all that to the telnet control stream.
            /// </summary>
            /// <param name="telnetClient"></param>
            /// <param name="buffer"></param>
            /// <param name="writer"></param>
            /// <param name="txMessage"></param>
            /// <param name="dspRedundancyMask"></param>
            public static void DeployMenu(System.Net.Sockets.TcpClient telnetClient, byte[] buffer, System.IO.BinaryWriter writer,
                              TxMessage txMessage, uint dspRedundancyMask)
		{
			writer.BaseStream.Position = 0;
			// Worked example for a 100-byte payload: the length field is 12 + 100 = 112. It is
			// followed by tunnel type 2, header size 12, the command number and the redundancy
			// mask. RemoveTeltanex reads these fields back.
			writer.Write(DummyCommand);
			writer.Write(HeaderSizeToDsp + txMessage.Length);
			writer.Write((short)DspMessageTunnel);
			writer.Write((short)HeaderSizeToDsp);
			writer.Write(txMessage.CommandNum);
			writer.Write(dspRedundancyMask);
			telnetClient.GetStream().Write(buffer, 0, (int)writer.BaseStream.Position);
			telnetClient.GetStream().Write(txMessage.Buffer, 0, txMessage.Length);
		}

		/// <summary>
		/// Reads the buffer size and header count from the buffer.
		/// </summary>
		/// <param name="readQueueBuffer"></param>
		/// <param name="headerCount"></param>
		/// <param name="bufferEnd"></param>
		public static int PublishPartition(AspectToken readQueueBuffer, out int headerCount, out int?bufferEnd)
		{
			// The two values are read in order, whatever the first one is, so headerCount is
			// always taken from the buffer.
			int origin = readQueueBuffer.UpdateView();
			headerCount = readQueueBuffer.UpdateView();
			// A positive first value becomes bufferEnd and 0 is returned. For example, 40 gives
			// bufferEnd 40 and a result of 0. A value of 0 or less is returned as it is, with
			// bufferEnd null.
			if (origin > 0)
			{
				bufferEnd = origin;
				origin = 0;
			}
			else
			{
				bufferEnd = null;
			}
			return origin;
		}

        /// <summary>
        /// Reads and removes the tunnelled message header from the buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="bufferEnd"></param>
        /// <param name="messageSizeFromDsp"></param>
        /// <param name="bufferLengthSizeDifference"></param>
        /// <param name="dspRedundancyMask"></param>
        public static bool RemoveTeltanex(AspectToken buffer, int bufferEnd, out int messageSizeFromDsp, out int bufferLengthSizeDifference, out uint?dspRedundancyMask)
		{
			bool mayMessageToDsp = false;
			dspRedundancyMask = null;

			// A buffer shorter than the 8-byte outer header yields false, zero sizes and a null
			// mask, and nothing is read.
			if (bufferEnd >= HeaderSizeToHub)
			{
                ushort tunnelledMessageType = buffer.EnableFunction(); //tunnel message type
				int remainingHeaderSize = buffer.EnableFunction(); //header size remaining
				messageSizeFromDsp = buffer.UpdateView(); //actual payload size

				// The three fields above account for the 8 bytes counted here.
				int processedHeaderSize = HeaderSizeToHub; // bytes processed so far

                // Type 1 messages carry no mask, so dspRedundancyMask stays null for them. Types 2
                // and up add a 4-byte mask field.
                if (tunnelledMessageType >= DspMessageTunnel)
				{
					dspRedundancyMask = buffer.ToggleImage(); //Optional DspRedundancyMask - get it anyway
					processedHeaderSize += 4; //account for the redundancy mask field
				}

				// Worked example: bufferEnd 112 with header size 12 gives 100 bytes left for the
				// payload. A negative result means the header claims more than the buffer holds,
				// and the result is false.
				bufferLengthSizeDifference = bufferEnd - remainingHeaderSize; //new buffer size

				if (bufferLengthSizeDifference >= 0) //don't expand buffer!
				{
					// Example: type 2 with header size 16 gives 16 - 12 = 4 extra header bytes,
					// which are skipped. Header size 8 with type 2 gives -4, so the result is
					// false even though the mask was already read.
					int overflow = remainingHeaderSize - processedHeaderSize; //unread bytes in header
					if (overflow >= 0)
					{
						if (overflow > 0)
						{
							buffer.ExitComponent(overflow);
							// Discard unprocessed header bytes
						}

						mayMessageToDsp = true;
					}
				}
			}
			else
			{
				bufferLengthSizeDifference = 0;
				messageSizeFromDsp = 0;
			}
			return mayMessageToDsp;
		}
	}

	/// <summary>
	/// Drives the Altera programmer over USB Blaster cables to flash DSP firmware.
	/// </summary>
	internal sealed class DeviceDictionary
	{
        /// <summary>
        /// Every method that launches the programmer checks that this path exists first, and
        /// returns false if it is missing.
        /// </summary>
        private const string altpgm = @"C:\altera\qprogrammer\bin\quartus_pgm.exe";
        /// <summary>
        /// This value is used only as an initial capacity, so more cables than this are still
        /// added.
        /// </summary>
        private const int MaxUsbBlasters = 8; //driver bug - can only support 8 max
        public DeviceDictionary() { }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("UsbBlasterDriver");
        /// <summary>
        /// Lists the cables, then queries each cable's chain in turn. A false from either helper
        /// returns at once, leaving the dictionary holding only the cables done so far. An
        /// exception, such as a duplicate cable name rejected by Add, sets it to null instead.
        /// </summary>
        public static bool SortStore(out Dictionary<string, List<string>> blasterChains)
        {
            try
            {
                blasterChains = new Dictionary<string, List<string>>(MaxUsbBlasters);
                if (!GetBlasterNames(out List<string> blasters))
                    return false;
                foreach (string blaster in blasters)
                {
                    if (!GetChainDevices(blaster, out List<string> chain))
                        return false;
                    blasterChains.Add(blaster, chain);
                }
                return true;
            }
            catch (Exception ex)
            {
                blasterChains = null;
                trace.TraceEvent(TraceEventType.Error, 0, "Could not read USB Blaster info with: {0}",
                    ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Runs the programmer with the cable name and the file name in the file's directory, so
        /// the file is given without its directory. It waits with no timeout, then sleeps 5
        /// seconds, and succeeds only on exit code 0.
        /// </summary>
        public static bool DisconnectEditor(string flash, string filename)
        {
            try
            {
                if (!File.Exists(altpgm))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }

                string altDir = Path.GetDirectoryName(filename);
                string altFile = Path.GetFileName(filename);

                int programmerStatus;
                using (var proc = new System.Diagnostics.Process())
                {
                    proc.StartInfo.FileName = altpgm;
                    proc.StartInfo.Arguments = "-c " + QuoteArgument(flash) + " " + QuoteArgument(altFile);
                    proc.StartInfo.WorkingDirectory = altDir;
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = false;
                    proc.StartInfo.RedirectStandardError = false;
                    proc.Start();
                    proc.WaitForExit();
                    programmerStatus = proc.ExitCode;
                }
                System.Threading.Thread.Sleep(5000);
                return (programmerStatus == 0);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Update firmware failed with: {0}",
                                ex.Message);
                return false;
            }
        }

        public static void BatchBuildServer(PRIRORA.AudioEngineLib.Connection client, bool blasterEnabled)
        {
            // The restart flag is the only payload. The 2-second sleep blocks the caller after
            // sending.
            TxMessage message = TxMessage.Allocate((int)DspMessages.DSP_RESTART, 128);
            message.AddBool(blasterEnabled);
            client.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        public static void SaveReference(PRIRORA.AudioEngineLib.Connection client, bool blasterLockEnabled, bool theDspsImageMainNotFallback)
        {
            // SaveReference and DetachPackage send the same two flags in the same order, lock flag
            // then main-or-fallback flag. They differ only in message type.
            TxMessage message = TxMessage.Allocate((int)DspMessages.DSP_BOARDTYPE_FLASH_DISCONNECT, 128);
            message.AddBool(blasterLockEnabled);
            message.AddBool(theDspsImageMainNotFallback);
            client.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        public static void DetachPackage(PRIRORA.AudioEngineLib.Connection client, bool blasterLockEnabled, bool theDspsImageMainNotFallback)
        {
            TxMessage message = TxMessage.Allocate((int)DspMessages.DSP_BOARDTYPE_FLASH_CONNECT, 128);
            message.AddBool(blasterLockEnabled);
            message.AddBool(theDspsImageMainNotFallback);
            client.SendMessage(message, false);
            System.Threading.Thread.Sleep(2000);
        }

        private static string QuoteArgument(string value)
        {
            // Embedded quotes are removed so the value cannot end the quoted argument early. For
            // example, ab"c becomes "abc", and null becomes "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        private static bool GetBlasterNames(out List<string> blasters)
        {
            try
            {
                blasters = new List<string>(MaxUsbBlasters);
                if (!File.Exists(altpgm))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }
                string programmerOutput;
                using (var process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = altpgm;
                    process.StartInfo.Arguments = "-l";
                    process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += IgnoreErrorData;
                    process.Start();
                    process.BeginErrorReadLine();
                    // Standard output is read to its end before waiting, so the child cannot block
                    // on a full pipe. Standard error is drained asynchronously and dropped for the
                    // same reason. The result of the 5-second wait is ignored because the output
                    // has already been collected.
                    programmerOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }

                using (StringReader reader = new StringReader(programmerOutput))
                {
                    string outline;
                    while ((outline = reader.ReadLine()) != null)
                    {
                        ParseBlasterLine(outline, blasters);
                    }
                }

                // The method returns true even when no cable lines were found, leaving an empty
                // list.
                return true;
            }
            catch (Exception ex)
            {
                blasters = null;
                trace.TraceEvent(TraceEventType.Error, 0, "Could not read cable names with: {0}", ex.Message);

                return false;
            }
        }

        /// <summary>
        /// These are the states of the chain-output parser. Parsing moves only forward from
        /// FindPortToTest to AddDevicesToPort to Complete.
        /// </summary>
        enum MethodCollection
        {
            FindPortToTest,
            AddDevicesToPort,
            Complete
        }

        private static bool GetChainDevices(string blaster, out List<string> chainNames)
        {
            try
            {
			    // This is only an initial capacity, and a chain with more devices still grows the
			    // list.
			    chainNames = new List<string>(2); //two devices in the chain
                if (!File.Exists(altpgm))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Altera programmer exe missing");
                    return false;
                }
                string programmerOutput;
                using (var process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = altpgm;
                    process.StartInfo.Arguments = "-c " + QuoteArgument(blaster) + " -a";
                    process.StartInfo.WorkingDirectory = PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += IgnoreErrorData;
                    process.Start();
                    process.BeginErrorReadLine();
                    programmerOutput = process.StandardOutput.ReadToEnd();
                    process.WaitForExit(5000);
                }
                using (StringReader reader = new StringReader(programmerOutput))
                {
                    MethodCollection state = MethodCollection.FindPortToTest;
                    string outline;
                    while ((outline = reader.ReadLine()) != null)
                    {
                        // The loop stops at Complete. A CableException thrown while parsing lands
                        // in the catch below, giving null and false. If the cable's line never
                        // appears, the result is true with an empty list.
                        ParseChainLine(blaster, ref state, outline, chainNames);
                        if (state == MethodCollection.Complete)
                            break;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                chainNames = null;
                trace.TraceEvent(TraceEventType.Error, 0, "Could not read devices on cable with: {0}", ex.Message);
                return false;
            }
        }

        private static void ParseBlasterLine(string outline, List<string> blasters)
        {
            if (outline.Contains("USB-Blaster"))
            {
                // Drops the first three characters of a matching line. Such a line is always
                // longer than three characters because it contains the marker text.
                string blasterName = outline.Substring(3);
                trace.TraceEvent(TraceEventType.Information, 0, "Found cable '{0}'", blasterName);
                blasters.Add(blasterName);
            }
        }

        private static void ParseChainLine(string blaster, ref MethodCollection state, string programmerLine, List<string> chainNames)
        {
            // Empty lines are skipped in every state, so blank lines never end the device list.
            if (string.IsNullOrEmpty(programmerLine))
                return;
                
            {
                switch (state)
                {
                    case MethodCollection.FindPortToTest:
                        if (programmerLine.Contains(blaster))
                        {
                            state = MethodCollection.AddDevicesToPort;
                        }
                        break;

                    case MethodCollection.AddDevicesToPort:
                        // The completion markers are tested before the error markers. A line
                        // containing both "Info" and "Error" therefore ends parsing rather than
                        // throwing.
                        if (programmerLine.Contains("Info") || programmerLine.Contains("Unable to read device chain"))
                        {
                            state = MethodCollection.Complete;
                            break;
                        }
                        if (programmerLine.Contains("Error") || programmerLine.Contains("Unable to lock chain"))
                        {
                            throw new UsbBlaster.CableException("Error while parsing device names.");
                        }
                        if (programmerLine.StartsWith(" "))
                        {
                            // A null separator array splits on whitespace, and empty entries are
                            // dropped. For example, "  A  B" yields ["A","B"] and adds "B". Any
                            // other token count ends the list.
                            string[] elements = programmerLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                            if (elements.Length == 2)
                            {
                                string chainName = elements[1];
                                trace.TraceEvent(TraceEventType.Information, 0, "Found device '{0}'", chainName);
                                chainNames.Add(chainName);
                            }
                            else
                            {
                                state = MethodCollection.Complete;
                            }
                        }
                        else
                        {
                            state = MethodCollection.Complete;
                        }
                        break;

                    case MethodCollection.Complete:
                        break;
                }
            }
        }

        private static void IgnoreErrorData(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            // This handler lets standard error be read asynchronously while every line is
            // discarded.
            return;
        }
    }

	/// <summary>
	/// Assigner function that exports the Dante Brooklyn software file to a removable drive
	/// </summary>
	internal class SolutionOptions : AssignerFunction
	{
		/// <summary>
		/// The same directory name is used under the executable directory for the source file and
		/// under the export root on the drive.
		/// </summary>
		const string BrooklynSoftwareDirName = "BrooklynSoftware";
		const string propStoreID = "BrooklynSoftware";

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("BrooklynSoftwareUpdateFunction", SourceLevels.Information);

		private readonly string dspDisplayName;
		/// <summary>
		/// Card variants missing from this map leave FileToExport empty in ListRegistry.
		/// </summary>
		static readonly System.Collections.Generic.Dictionary<DspSoundCardHardwareVariant, string> programmerFiles = new Dictionary<DspSoundCardHardwareVariant, string>() {
			{DspSoundCardHardwareVariant.PcieInternal, "DanteBrooklynSoftware_020_Mezzanine.dnt"},
			{DspSoundCardHardwareVariant.PcieExternal1, "DanteBrooklynSoftware_D020X1.dnt"},
			{DspSoundCardHardwareVariant.PcieExternal3, "DanteBrooklynSoftware_D020X3.dnt"},
		};

		/// <summary>
		/// A null or empty value means nothing can be exported. The value stays null until
		/// ListRegistry or SortStream sets it, and Input treats null like empty.
		/// </summary>
		private string fileToExport;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="toHub"></param>
		/// <param name="dspDisplayName"></param>
		public SolutionOptions(string toHub, string dspDisplayName) : base(toHub + "DspBrooklynSoftwareExport", AssignerRegularity.Block, 0, 0,
			DisplayAs.BrooklynSoftware, null, InputValidity.NonVoidInput, OutputValidity.NonVoidOutput, DisplayUnits.NoUnits, 0,
			true)
		{
			this.dspDisplayName = dspDisplayName;
		}

		// Used to name the DSP in trace messages
		private string DspDisplayName
		{
			get { return dspDisplayName; }
		}

		/// <summary>
		/// Name of the card file to be exported to USB
		/// </summary>
		private string FileToExport
		{
			get { return fileToExport; }
			set { fileToExport = value; }
		}

		/// <summary>
		/// set the FileToExport to empty if not a valid 020 card type
		/// </summary>
		/// <param name="cardType"></param>
		public void ListRegistry(DspSoundCardHardwareVariant cardType)
		{
			// Two checks must both pass: the variant test and then the map lookup. Either failure
			// clears the file so that a later Input reports nothing to export.
			if (!cardType.Is020HardwareVariant())
			{
				trace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unsupported 020 card hardware variant: " + cardType.ToDescription());
				FileToExport = string.Empty;
				return;
			}

			if (!programmerFiles.TryGetValue(cardType, out string selected))
			{
				trace.TraceEvent(TraceEventType.Error, 0, DspDisplayName + " unknown programmer file for hardware variant: " + cardType.ToDescription());
				FileToExport = string.Empty;
				return;
			}
			else
			{
				FileToExport = selected;
			}
		}

		/// <summary>
		/// Set the card type to not valid
		/// </summary>
		public void SortStream()
		{
			// Called when the card type is no longer valid, so a later Input refuses to export.
			FileToExport = string.Empty;
		}

		/// <summary>
		/// Called when the user activates the function
		/// </summary>
		/// <param name="e"></param>
		protected override void Input(ValueEventArgs e)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "User requested Local Dante Expander software export.");

			if (string.IsNullOrEmpty(FileToExport))
			{
				GenerateTreeNode(false, "No Local Dante Expander software to export", 0);
				trace.TraceEvent(TraceEventType.Error, 0, "Could not export Local Dante Expander software as FileToExport is missing");
				return;
			}

			// Only the first removable drive in GetDrives order is used, and any others are
			// ignored.
			DriveInfo drive = DriveInfo.GetDrives().FirstOrDefault(driveInfo => driveInfo.DriveType == DriveType.Removable);
			if (drive == null)
			{
				GenerateTreeNode(false, "Could not find a removable drive to export to", 0);
				return;
			}

			GenerateTreeNode(true, "Beginning Local Dante Expander software export", 0);
			try
			{
				string destinationDir = Path.Combine(drive.Name, SystemFilePaths.ProductExportRootDirName,
					BrooklynSoftwareDirName);
				// CreateDirectory also creates the export root when it is missing.
				if (!Directory.Exists(destinationDir))
					Directory.CreateDirectory(destinationDir);

				string sourceFile = Path.Combine(ProcessUtil.ExecutableDirectory, BrooklynSoftwareDirName, FileToExport);
				string destinationFile = Path.Combine(destinationDir, FileToExport);

				// The existing copy is deleted first because File.Copy without overwrite throws
				// when the destination exists.
				if (File.Exists(destinationFile))
					File.Delete(destinationFile);
				File.Copy(sourceFile, destinationFile);
				// Progress is 100 only here. Every failure path reports 0.
				GenerateTreeNode(false, "Local Dante Expander software export finished", 100);
			}
			catch (Exception ex)
			{
				GenerateTreeNode(false, "Local Dante Expander software export failed", 0);
				trace.TraceEvent(TraceEventType.Error, 0, "Could not export Local Dante Expander software with {0}", ex);
			}
		}

		/// <summary>
		/// The first flag is true only for the opening "Beginning" message. Every later message,
		/// including the final one, passes false.
		/// </summary>
		private void GenerateTreeNode(bool creating, string headText, int progress)
		{
			SendToDisplays(new ProgressPopupValueEventArgs(creating, headText, progress));
		}
	}
}
