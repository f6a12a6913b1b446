/*
 * Runs an external programmer executable at a fixed path to list cables, list the devices on each
 * cable and write firmware. It also sends three small flag commands over a Connection. Listing
 * runs the tool once with -l to collect cable names, then once per cable with -c and -a, parsing
 * each run's standard output line by line. The listing and firmware methods catch exceptions and
 * report failure by returning false and tracing. The firmware writer and the three send helpers
 * block the calling thread with fixed sleeps after their work.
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
	internal sealed class StreamTable
	{
		private const string ProgrammerExePath = @"C:\altera\qprogrammer\bin\quartus_pgm.exe";

		/// <summary>
		/// Used only as an initial collection capacity, so more cables than this are still
		/// collected.
		/// </summary>
		private const int MaxCables = 8;

		public StreamTable() { }

		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("UsbBlasterDriver");
		
        /// <summary>
        /// Parser states for device listing: wait for the line naming the cable, collect device
        /// lines, then stop.
        /// </summary>
        private enum ParseState
		{
			FindCable,
			ReadDevices,
			Done,
		}

		/// <summary>
		/// Returns false with an empty dictionary if cable listing fails, or with a partly filled
		/// one if a later cable fails. It returns null if an exception escapes, such as Add
		/// rejecting a duplicate cable name.
		/// </summary>
		public static bool PublishGroup(out Dictionary<string, List<string>> cables)
		{
			try
			{
				cables = new Dictionary<string, List<string>>(MaxCables);
				List<string> cableNames;

				if (!ShowActivator(out cableNames))
				{
					return false;
				}

				foreach (string cable in cableNames)
				{
					List<string> deviceNames;

					if (!ResolvePartition(cable, out deviceNames))
					{
						return false;
					}
					cables.Add(cable, deviceNames);
				}

				return true;
			}
			catch (Exception e)
			{
				cables = null;
				Tracer.TraceEvent( TraceEventType.Error, 0, "Could not read USB Blaster info with: {0}", e.Message );
				return false;
			}
		}

		public static bool AddSelection(string cableName, string firmwarePath)
		{
			try
			{
				if (!File.Exists(ProgrammerExePath))
				{
					Tracer.TraceEvent( TraceEventType.Error, 0, "Altera programmer exe missing" );
					return false;
				}
				// The tool runs in the firmware file's own directory and is given only the file
				// name.
				string directory = Path.GetDirectoryName(firmwarePath);
				string fileName = Path.GetFileName(firmwarePath);
				int exitCode;
				using (Process process = new Process())
				{
					process.StartInfo.FileName = ProgrammerExePath;
					process.StartInfo.Arguments = "-c " + QuoteArgument(cableName) + " " + QuoteArgument(fileName);
					process.StartInfo.WorkingDirectory = directory;
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardOutput = false;
					process.StartInfo.RedirectStandardError = false;
					process.Start();
					// Waits with no timeout, so a programmer that never exits blocks this call.
					process.WaitForExit();
					exitCode = process.ExitCode;
				}
				// Fixed five-second pause before reporting the result. Only exit code 0 counts as
				// success.
				Thread.Sleep(5000);
				return exitCode == 0;
			}
			catch ( Exception e)
			{
				Tracer.TraceEvent( TraceEventType.Error, 0, "Update firmware failed with: {0}", e.Message );
				return false;
			}
		}

		/// <summary>
		/// Each of the three send helpers puts its flags into a small message, sends it, reads no
		/// reply, and then blocks the caller for two seconds.
		/// </summary>
		public static void ShowTreeNode(Connection connection, bool tree)
		{
			TxMessage msg = TxMessage.Allocate(30, 128);
			msg.AddBool(tree);
			connection.SendMessage(msg, false);
			Thread.Sleep(2000);
		}

		public static void RemoveDrive(Connection connection, bool purge, bool lockXml)
		{
			TxMessage msg = TxMessage.Allocate(31, 128);
			msg.AddBool(purge);
			msg.AddBool(lockXml);
			connection.SendMessage(msg, false);
			Thread.Sleep(2000);
		}

		public static void AllocateXmlFile(Connection connection, bool tree, bool lockxml)
		{
			TxMessage msg = TxMessage.Allocate(32, 128);
			msg.AddBool(tree);
			msg.AddBool(lockxml);
			connection.SendMessage(msg, false);
			Thread.Sleep(2000);
		}

		/// <summary>
		/// Strips embedded double quotes and wraps the rest in quotes, so null becomes "" and a"b
		/// becomes "ab".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			return "\"" + (value ?? "").Replace("\"", "") + "\"";
		}

		private static bool ShowActivator(out List<string> cableNames)
		{
			string errMsg;

			try
			{
				cableNames = new List<string>(MaxCables);

				if (!File.Exists(ProgrammerExePath))
				{
					Tracer.TraceEvent( TraceEventType.Error, 0, "Altera programmer exe missing" );
					return false;
				}

				const string arguments = "-l";

				string stdout;

				using (Process process = new Process())
				{
					process.StartInfo.FileName = ProgrammerExePath;
					process.StartInfo.Arguments = arguments;
					process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardOutput = true;
					process.StartInfo.RedirectStandardError = true;
					// Standard error is drained asynchronously into a handler that discards it, so
					// a full error pipe cannot stall the tool while standard output is read to its
					// end.
					process.ErrorDataReceived += IgnoreErrorData;
					process.Start();

					process.BeginErrorReadLine();
					stdout = process.StandardOutput.ReadToEnd();
					// The timeout's result is ignored, since standard output has already been read
					// to its end by this point.
					process.WaitForExit(5000);
				}

				using (StringReader reader = new StringReader(stdout))
				{
					string line;

					while ((line = reader.ReadLine()) != null)
					{
						ShowAssembly(line, cableNames);
					}
				}

				return true;
			}
			catch (Exception e)
			{
				errMsg = e.Message;
			}

			cableNames = null;
			Tracer.TraceEvent( TraceEventType.Error, 0, "Could not read cable names with: {0}", errMsg );
			return false;
		}

		private static bool ResolvePartition(string cablename, out List<string> deviceNames)
		{
			string cmdOut;
			string errMsg;

			try
			{
				deviceNames = new List<string>(2);

				if (!File.Exists(ProgrammerExePath))
				{
					Tracer.TraceEvent( TraceEventType.Error, 0, "Altera programmer exe missing" );
					return false;
				}

				string arguments = "-c " + QuoteArgument(cablename) + " -a";

				string stdout;

				using (Process process = new Process())
				{
					process.StartInfo.FileName = ProgrammerExePath;
					process.StartInfo.Arguments = arguments;
					process.StartInfo.WorkingDirectory = ProcessUtil.ExecutableDirectory;
					process.StartInfo.UseShellExecute = false;
					process.StartInfo.RedirectStandardOutput = true;
					process.StartInfo.RedirectStandardError = true;
					process.ErrorDataReceived += IgnoreErrorData;
					process.Start();

					process.BeginErrorReadLine();
					stdout = process.StandardOutput.ReadToEnd();
					process.WaitForExit(5000);
				}

				using (StringReader reader = new StringReader(stdout))
				{
					// Parsing starts at FindCable, and the state carries across lines by
					// reference.
					ParseState x = ParseState.FindCable;
					string line;

					while ((line = reader.ReadLine()) != null)
					{
						OrderDialog(cablename, ref x, line, deviceNames);

						if (x == ParseState.Done)
						{
							break;
						}
					}
				}

				return true;
			}
			catch (Exception e)
			{
				// Exceptions include the parser's error for lines with Error or Unable to lock
				// chain. The device list is then null.
				cmdOut = e.Message;
			}

			deviceNames = null;
			errMsg = cmdOut;
			Tracer.TraceEvent( TraceEventType.Error, 0, "Could not read devices on cable with: {0}", errMsg );
			return false;
		}

		/// <summary>
		/// Keeps any line that mentions USB-Blaster and drops its first three characters, so "1)
		/// USB-Blaster" yields "USB-Blaster".
		/// </summary>
		private static void ShowAssembly(string line, ICollection<string> cableNames)
		{
			if (line.Contains("USB-Blaster"))
			{
				string cableName = line.Substring(3);
				Tracer.TraceEvent( TraceEventType.Information, 0, "Found cable '{0}'", cableName );
				cableNames.Add(cableName);
			}
		}

		private static void OrderDialog(string cableName, ref ParseState state, string line,
																		List<string> deviceNames)
		{
			// Blank lines are ignored in every state.
			if (string.IsNullOrEmpty(line))
			{
				return;
			}

			switch (state)
			{
				case ParseState.FindCable:
					if (line.Contains(cableName))
					{
						state = ParseState.ReadDevices;
					}
					break;
				case ParseState.ReadDevices:
					// Checked before the error strings, so a line containing both Info and Error
					// ends parsing instead of throwing.
					if (line.Contains("Info") || line.Contains("Unable to read device chain"))
					{
						state = ParseState.Done;
					}
					else if (line.Contains("Error") || line.Contains("Unable to lock chain"))
					{
						throw new ActivityLayout("Error while parsing device names.");
					}
					else if (line.StartsWith(" "))
					{
						// Indented lines are split on whitespace. Exactly two tokens give the
						// second as a device name, so "  A B" adds B. Any other count ends the
						// list.
						string[] tokens = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
						if (tokens.Length == 2)
						{
							string deviceName = tokens[1];
							Tracer.TraceEvent( TraceEventType.Information, 0, "Found device '{0}'", deviceName );
							deviceNames.Add(deviceName);
						}
						else
						{
							state = ParseState.Done;
						}
					}
					else
					{
						// Any unindented line that matches none of the strings above also ends the
						// list.
						state = ParseState.Done;
					}
					break;
			}
		}

		private static void IgnoreErrorData(object sender, DataReceivedEventArgs e) { }
	}
}
