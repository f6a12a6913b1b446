using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	/// <summary>
	/// DspSoftwareUpdater performs the following functions:
	/// 
	/// - Identifies the version of software on the DSP at connection
	/// 
	/// - Manages the current version of all the possible software that can be required. Thus, it can be used to determine 
	/// if the connected DSP is at the correct code version
	/// 
	/// - If the connected DSP is not at the correct version, it can download a new version
	/// 
	/// - Can update the DSP monitors with the monitor file
	/// 
	/// </summary>
	internal class PartitionInfo
	{
		/// <summary>
		/// File object class
		/// </summary>
		private struct UpdateFileInfo
		{
			public string FullPath { get; set; }

			public string Version { get; set; }
		}

		//Constant Declaration

		private const string AppFileName = "app.rtb";
		/// <summary>
		/// The DSP file names that uploads replace; an app update and a monitor update each delete,
		/// send and re-boot only their own name.
		/// </summary>
		private const string MonitorFileName = "mon.rtb";
		/// <summary>
		/// Bytes after this ASCII marker in an update file hold the version, read up to the first
		/// space within 16 characters.
		/// </summary>
		private const string VersionMarker = "This is the software version ";

		private static readonly SeverityTraceSource Tracer =
			new SeverityTraceSource("DspSoftwareUpdater", SourceLevels.Information);
		private readonly Connection connection;

		#region Class members

		private readonly AssemblyStack versionFunction;
		private readonly string monitorFilePath;
		/// <summary>
		/// One update file per hardware variant, with its version read once at construction; a
		/// duplicate variant key in the selection throws from Add.
		/// </summary>
		private readonly Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, UpdateFileInfo> updateFiles =
			new Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, UpdateFileInfo>();

		/// <summary>
		/// Empty means no version is known, either before the first report or after the connection
		/// is lost.
		/// </summary>
		private string currentVersion = "";

		#endregion

		#region Constructors

		public PartitionInfo(Connection parent, string rootRegistry,
			Dictionary<ConsoleHardwareConfiguration.DspHardwareVariant, string> selection)
		{
			connection = parent;
			monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, rootRegistry);
			foreach (KeyValuePair<ConsoleHardwareConfiguration.DspHardwareVariant, string> entry in selection)
			{
				var fullPath = Path.Combine(ProcessUtil.ExecutableDirectory, entry.Value);
				// Versions are read here only, so replacing an update file on disk needs a new
				// instance to be noticed.
				updateFiles.Add(entry.Key, new UpdateFileInfo {FullPath = fullPath, Version = ReadVersionFromFile(fullPath)});
			}
			versionFunction = new AssemblyStack(connection);
			// Publishes a not-connected status at once so displays show a row before any DSP
			// reports.
			versionFunction.RebuildDatabaseAndClearServer("", "", "Error: Not connected", false);
		}

		#endregion

		/// <summary>
		/// Sets disconnection conditions.
		/// </summary>
		public void ResolvePartition()
		{
			currentVersion = "";
			versionFunction.RebuildDatabaseAndClearServer("", "", "Error: Connection lost", false);
		}
		/// <summary>
		/// Retruns current DSP code version.
		/// </summary>
		/// <returns>Current version.</returns>
		public string ShowAssembly()
		{
			return currentVersion;
		}

		/// <summary>
		/// Sets the DSP code version
		/// </summary>
		/// <param name="versionString">The version at power up.</param>
		/// <param name="varient">DSP Hardware Variant</param>
		public void OrderDialog(string versionString,
			ConsoleHardwareConfiguration.DspHardwareVariant varient)
		{

			currentVersion = versionString;
			// Empty when the variant has no update file or its version could not be read.
			string requiredVersion = ViewPath(varient);

			// The checks run in this order so a missing DSP report outranks a missing file, and
			// only a real mismatch of two non-empty versions sets the update flag.
			if (currentVersion.Equals(""))
			{
				versionFunction.RebuildDatabaseAndClearServer(currentVersion, requiredVersion, "Error: No current version", false);
				return;
			}
			if (requiredVersion.Equals(""))
			{
				versionFunction.RebuildDatabaseAndClearServer(currentVersion, requiredVersion, "Error: Missing update file",
					false);
				return;
			}
			if (currentVersion.Equals(requiredVersion))
			{
				versionFunction.RebuildDatabaseAndClearServer(currentVersion, requiredVersion, "Up to date", false);
				return;
			}
			versionFunction.RebuildDatabaseAndClearServer(currentVersion, requiredVersion, "Automatic update pending", true);
		}

		/// <summary>
		/// Returns the version to be used for the i/p DSP hardware variant
		/// </summary>
		/// <param name="varient"></param>
		/// <returns></returns>
		public string ViewPath(ConsoleHardwareConfiguration.DspHardwareVariant varient)
		{
			if ( updateFiles.ContainsKey( varient ) )
			{
				return updateFiles[varient].Version;
			}
			Tracer.TraceEvent( TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}", varient );
			return string.Empty;
		}

		/// <summary>
		/// Returns whether the version to be used for the supplied DSP hardware variant is the same as that 
		/// reported by the DSP
		/// </summary>
		/// <param name="varient"></param>
		/// <returns></returns>
		public bool CloseFile(ConsoleHardwareConfiguration.DspHardwareVariant varient)
		{
			string requiredVersion = ViewPath(varient);
			// Two empty strings compare equal here, so an unknown version on both sides reads as
			// matching.
			return currentVersion.Equals(requiredVersion);
		}

		#region Private Methods

		private static string ReadVersionFromFile(string filePath)
		{
			// Outside these modes no file is opened and every variant gets an empty required
			// version.
			if (ProcessUtil.AccessUpdateFiles || ProcessUtil.ConnectToDsp)
			{
				//When operating in Offline mode, we access the update files in the
				//assembly directory (C#Build) or we update the DSPs when connected
				byte[] fileBytes = ReadFile(filePath);
				// A null buffer from a failed read makes FindPattern return -1, so an unreadable
				// file yields an empty version.
				int markerIndex = FindPattern(fileBytes, ToAsciiBytes(VersionMarker));

				//Extract version string from the byte[]
				if (markerIndex < 0)
				{
					return "";
				}

				string versionString =
					System.Text.Encoding.ASCII.GetString(fileBytes, markerIndex + VersionMarker.Length, 16);
				const char endChar = ' ';
				int length = versionString.IndexOf(endChar);

				// A version with no space inside the 16 characters, or starting with one, is
				// treated as absent.
				if (length <= 0)
				{
					return "";
				}
				versionString = versionString.Substring(0, length);

				return versionString;
			}

			//Return empty handed if is in Offline mode but WITHOUT DSP updates.
			return "";
		}

		private static byte[] ToAsciiBytes(string text)
		{
			return System.Text.Encoding.ASCII.GetBytes(text);
		}

		private static bool IsInvalidSearch(
			byte[] buffer,
			byte[] pattern)
		{
			// A pattern longer than the buffer can never match, so the search is skipped with -1.
			return
				buffer == null || pattern == null ||
				buffer.Length == 0 || pattern.Length == 0 ||
				pattern.Length > buffer.Length;
		}

		private static bool MatchesAt(byte[] buffer, int offset, byte[] pattern)
		{
			// Stops a match from reading past the end when the offset is near the tail.
			if (pattern.Length > (buffer.Length - offset))
			{
				return false;
			}

			for (int i = 0; i < pattern.Length; ++i)
			{
				if (buffer[offset + i] != pattern[i])
				{
					return false;
				}
			}

			return true;
		}

		private static int FindPattern(
			byte[] buffer,
			byte[] pattern)
		{
			if (IsInvalidSearch(buffer, pattern))
			{
				return -1;
			}
			// A plain linear scan that returns the first match, so an earlier copy of the marker
			// wins.
			for (int i = 0; i < buffer.Length; ++i)
			{
				if (MatchesAt(buffer, i, pattern))
				{
					return i;
				}
			}

			return -1;
		}

		#endregion

		/// <summary>
		/// This method initiates an attempt to update the supplied version of DSP code
		/// </summary>
		/// <param name="dspHardwareVariant">The hardware variant of the DSP code needed to be loaded.</param>
		public void SortProject(ConsoleHardwareConfiguration.DspHardwareVariant dspHardwareVariant)
		{
			if (updateFiles.ContainsKey(dspHardwareVariant))
			{
				Tracer.TraceEvent(TraceEventType.Information, 0, "Updating dsp code: current version=" + currentVersion +
					", required version=" + updateFiles[dspHardwareVariant].Version);
				UpdateFile(updateFiles[dspHardwareVariant].FullPath, AppFileName);
			}
			else
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "Unknown DSP app file info for hardware variant {0}.", dspHardwareVariant);
			}
		}

		/// <summary>
		/// This method copies the local monitors file to the DSPs.
		/// </summary>
		public void SelectToolbox()
		{
			Tracer.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
			UpdateFile(monitorFilePath, MonitorFileName);
		}

		#region System File Operations

		private void UpdateFile(string srcFilePath, string destFileName)
		{
			// Delete, send, then boot: chunks are appended under one name, so the old file must go
			// first, and the boot CRC is computed only once all data is on the DSP.
			DeleteFile(destFileName);
			SendFile(srcFilePath, destFileName);
			MakeBoot(destFileName);
		}

		private static byte[] ReadFile(string srcFilePath)
		{
			try
			{
				return File.ReadAllBytes(srcFilePath);
			}
			catch (Exception e)
			{
				Tracer.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", srcFilePath, e.Message);
				return null;
			}
		}

		/// <summary>
		/// Create message to send the contents of file to the DSP
		/// </summary>
		/// <param name="srcFilePath"></param>
		/// <param name="destFileName"></param>
		private void SendFile(string srcFilePath, string destFileName)
		{
			Tracer.TraceEvent(TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + srcFilePath + ", destFileName=" +
				destFileName);
			byte[] buf = ReadFile(srcFilePath);

			// A failed read sends no data but the delete and boot messages still go out.
			int remaining = buf != null ? buf.Length : 0;
			int offset = 0;
			while (remaining > 0)
			{
				// Capacity is one MiB of data plus room for the name and length fields.
				TxMessage msg = TxMessage.Allocate(20, 1024 * 1024 + 1024);
				msg.AddString(destFileName);
				// Chunks are at most 1 MiB; a 2.5 MiB file goes as 1 MiB, 1 MiB and 0.5 MiB.
				int txNum = remaining < 1024 * 1024 ? remaining : 1024 * 1024;
				msg.AddInt(txNum);
				msg.AddBytes(buf, offset, txNum);
				offset += txNum;
				remaining -= txNum;

				connection.SendMessage(msg, true);
			}
		}

		/// <summary>
		/// Create message to delete a named file on the DSP
		/// </summary>
		/// <param name="destFileName"></param>
		private void DeleteFile(string destFileName)
		{
			Tracer.TraceEvent(TraceEventType.Information, 0, "DeleteFile dsp fileName=" + destFileName);
			TxMessage msg = TxMessage.Allocate(22, 128);
			msg.AddString(destFileName);
			connection.SendMessage(msg, true);
		}

		/// <summary>
		/// Create message to compute and update the boot crc for the named file on the DSP
		/// </summary>
		/// <param name="destFileName"></param>
		private void MakeBoot(string destFileName)
		{
			Tracer.TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + destFileName);
			TxMessage msg = TxMessage.Allocate(21, 128);
			msg.AddString(destFileName);
			connection.SendMessage(msg, true);
		}

		#endregion

		/// <summary>
		/// Publishes a single version row for this connection, keyed by redundancy rank so each DSP
		/// has its own entry.
		/// </summary>
		internal sealed class AssemblyStack : AssignerFunction
		{
			private readonly Connection connection;

			public AssemblyStack(Connection connection)
				: base(connection.DspRedundancyRank + "DspSoftwareVersionData",
					AssignerRegularity.Component,
					0,
					0,
					DisplayAs.VersionStrings,
					null,
					InputValidity.AlwaysValid,
					OutputValidity.AlwaysValid,
					DisplayUnits.None,
					LedColourType.Normal,
					true /* Is supported */)
			{
				this.connection = connection;
			}

			/// <summary>
			/// The boolean marks that an automatic update is pending for the row.
			/// </summary>
			public void RebuildDatabaseAndClearServer(string currentVersion, string requiredVersion, string updateStatus,
				bool inUpdate)
			{
				var Reg = new VersionListValueEventArgs(new[]
				{new VersionData(connection.DisplayName + " Software", currentVersion, requiredVersion, updateStatus, false, 0, 0, 0)
				});
				SendToDisplays(Reg);
			}

			protected override void Input(ValueEventArgs e) {}
		}
	}
}
