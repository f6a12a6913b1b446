/*
 * Tracks the software version running on one DSP, compares it with the version embedded in local
 * application files chosen by hardware variant, and publishes the outcome to displays through a
 * nested assigner function. The constructor reads each file's version once and sets a
 * not-connected status. CloneQueue then records the version the DSP reports and picks a status,
 * and TestEmulator clears it on connection loss. An update uploads a file to the DSP as a delete
 * message, one or more chunked send messages and a make-boot message, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
	internal class FormOptions
	{
		private readonly string monitorFilePath;

		private const string AppFileName = "app.rtb";

		private const string MonitorFileName = "mon.rtb";

		private const string VersionMarker = "This is the software version ";

		/// <summary>
		/// Empty until CloneQueue stores a reported version, and emptied again by TestEmulator;
		/// UncheckConnection compares against this value.
		/// </summary>
		private string currentVersion = "";

		private readonly PRIRORA.AudioEngineLib.Connection connection;

		private readonly StoreResolver versionFunction;

		/// <summary>
		/// Versions are read from disk only in the constructor, so a file replaced later keeps its
		/// old recorded version until a new instance is built.
		/// </summary>
		private readonly Dictionary<PRIRORA.NetworkTypes.DspHardwareVariant, AppFileInfo> appFiles = new System.Collections.Generic.Dictionary<PRIRORA.NetworkTypes.DspHardwareVariant, AppFileInfo>();

		private struct AppFileInfo
		{
			private string fullPath;

			private string version;

			public string FullPath
			{
				get
				{
					return fullPath;
				}
				set
				{
					fullPath = value;
				}
			}

			public string Version
			{
				get
				{
					return version;
				}
				set
				{
					version = value;
				}
			}
		}

		/// <summary>
		/// Display-only assigner function named from the connection's redundancy rank; the empty
		/// Input override ignores user input to it.
		/// </summary>
		internal sealed class StoreResolver : AssignerFunction
		{
			private readonly PRIRORA.AudioEngineLib.Connection connection;

			public StoreResolver(PRIRORA.AudioEngineLib.Connection connection)
				: base($"{connection.DspRedundancyRank}DspSoftwareVersionData", AssignerRegularity.Full, 0, 0, DisplayAs.VersionData, null, InputValidity.Bool, OutputValidity.Bool, DisplayUnits.Dominant, LedColourType.RedBlue, true)
			{
				this.connection = connection;
			}

			public void RemoveStub(string currentVersion, string requiredVersion, string status, bool updatePending)
			{
				// Each call sends a one-entry version list built from the given current, required
				// and status text.
				PRIRORA.NetworkTypes.VersionListValueEventArgs versionListValueEventArgs = new PRIRORA.NetworkTypes.VersionListValueEventArgs(new VersionData[1]
				{
					new VersionData($"{connection.DisplayName} Software", currentVersion, requiredVersion, status, false, 0, 0, 0)
				});
				SendToDisplays(versionListValueEventArgs);
			}

			protected override void Input(ValueEventArgs e)
			{
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspSoftwareUpdater", SourceLevels.Information);

		public FormOptions(PRIRORA.AudioEngineLib.Connection connection, string monitorFileName, Dictionary<PRIRORA.NetworkTypes.DspHardwareVariant, string> appFileNames)
		{
			this.connection = connection;
			monitorFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, monitorFileName);
			foreach (KeyValuePair<PRIRORA.NetworkTypes.DspHardwareVariant, string> item in appFileNames)
			{
				// File names resolve against the executable directory; a file whose version cannot
				// be read is stored with an empty version.
				string path = Path.Combine(ProcessUtil.ExecutableDirectory, item.Value);
				appFiles.Add(item.Key, new AppFileInfo
				{
					FullPath = path,
					Version = ReadFileVersion(path)
				});
			}
			versionFunction = new StoreResolver(this.connection);
			versionFunction.RemoveStub("", "", "Error: Not connected", updatePending: false);
		}

		public void TestEmulator()
		{
			currentVersion = "";
			versionFunction.RemoveStub("", "", "Error: Connection lost", updatePending: false);
		}

		public string ExtractBuilder()
		{
			return currentVersion;
		}

		public void CloneQueue(string version, PRIRORA.NetworkTypes.DspHardwareVariant variant)
		{
			currentVersion = version;
			string requiredVersion = DisconnectToolbox(variant);
			// Checks run in order, so an empty reported version wins over a missing file. Example:
			// current "1.2" and required "1.3" give update pending, while "1.3" and "1.3" give up
			// to date.
			if (currentVersion.Equals(""))
			{
				versionFunction.RemoveStub(currentVersion, requiredVersion, "Error: No current version", updatePending: false);
			}
			else if (requiredVersion.Equals(""))
			{
				versionFunction.RemoveStub(currentVersion, requiredVersion, "Error: Missing update file", updatePending: false);
			}
			else if (currentVersion.Equals(requiredVersion))
			{
				versionFunction.RemoveStub(currentVersion, requiredVersion, "Up to date", updatePending: false);
			}
			else
			{
				versionFunction.RemoveStub(currentVersion, requiredVersion, "Automatic update pending", updatePending: true);
			}
		}

		/// <summary>
		/// An unknown variant is logged and yields an empty string, which CloneQueue reports as a
		/// missing update file.
		/// </summary>
		public string DisconnectToolbox(PRIRORA.NetworkTypes.DspHardwareVariant variant)
		{
			if (appFiles.ContainsKey(variant))
			{
				return appFiles[variant].Version;
			}
			trace.TraceEvent(TraceEventType.Error, 0, "Required version is not known for DspHardwareVariant {0}", new object[1]
			{
				variant
			});
			return string.Empty;
		}

		public bool UncheckConnection(PRIRORA.NetworkTypes.DspHardwareVariant variant)
		{
			string requiredVersion = DisconnectToolbox(variant);
			// Plain string equality with no ordering, so a DSP running a newer version than the
			// file also counts as not matching.
			return currentVersion.Equals(requiredVersion);
		}

		private static string ReadFileVersion(string path)
		{
			// With neither ProcessUtil flag set the file is not opened and the version is empty.
			if (ProcessUtil.AccessUpdateFiles || ProcessUtil.ConnectToDsp)
			{
				byte[] data = ReadFile(path);
				int markerIndex = IndexOf(data, ToAsciiBytes(VersionMarker));
				// A missing marker is treated as not found, as is a missing or unreadable
				// file.
				if (markerIndex < 0)
				{
					return "";
				}
				// Reads up to 16 bytes after the marker, fewer when the file ends sooner.
				string version = Encoding.ASCII.GetString(data, markerIndex + VersionMarker.Length, Math.Min(16, data.Length - (markerIndex + VersionMarker.Length)));
				int spaceIndex = version.IndexOf(' ');
				// No space within the 16-byte window, or a space straight after the marker, gives
				// an empty version. Example: the marker followed by "2.10.3 build 42" yields
				// "2.10.3".
				if (spaceIndex <= 0)
				{
					return "";
				}
				version = version.Substring(0, spaceIndex);
				return version;
			}
			return "";
		}

		private static byte[] ToAsciiBytes(string text)
		{
			return Encoding.ASCII.GetBytes(text);
		}

		private static bool IsInvalidSearch(byte[] data, byte[] pattern)
		{
			// Rejects null or empty inputs and a pattern longer than the data, so IndexOf returns
			// -1 without scanning.
			return data == null || pattern == null || data.Length == 0 || pattern.Length == 0 || pattern.Length > data.Length;
		}

		private static bool MatchesAt(byte[] data, int offset, byte[] pattern)
		{
			// Keeps a match attempt near the end of data from reading past its last byte.
			if (pattern.Length > data.Length - offset)
			{
				return false;
			}
			for (int i = 0; i < pattern.Length; i++)
			{
				if (data[offset + i] != pattern[i])
				{
					return false;
				}
			}
			return true;
		}

		private static int IndexOf(byte[] data, byte[] pattern)
		{
			if (IsInvalidSearch(data, pattern))
			{
				return -1;
			}
			// Tries each offset in turn and returns the first match, so cost grows with data
			// length times pattern length.
			for (int i = 0; i < data.Length; i++)
			{
				if (MatchesAt(data, i, pattern))
				{
					return i;
				}
			}
			return -1;
		}

		public void CopyWindow(PRIRORA.NetworkTypes.DspHardwareVariant variant)
		{
			// Unknown variants are only logged; nothing is sent to the DSP.
			if (appFiles.ContainsKey(variant))
			{
				trace.TraceEvent(TraceEventType.Information, 0, "Updating dsp code: current version=" + currentVersion + ", required version=" + appFiles[variant].Version);
				UpdateFile(appFiles[variant].FullPath, AppFileName);
			}
			else
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Unknown DSP app file info for hardware variant {0}.", new object[1]
				{
					variant
				});
			}
		}

		public void AddEmulator()
		{
			trace.TraceEvent(TraceEventType.Information, 0, "Updating dsp monitor.");
			UpdateFile(monitorFilePath, MonitorFileName);
		}

		private void UpdateFile(string sourcePath, string destinationFileName)
		{
			byte[] sourceData = ReadFile(sourcePath);
			// An empty or unreadable source stops here, before the delete message, so the file
			// already on the DSP is left in place.
			if (sourceData == null || sourceData.Length == 0)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "UpdateFile: no data to send from '{0}'", new object[1]
				{
					sourcePath
				});
				return;
			}
			// Delete, send and make-boot are issued in this order; SendFile reads the source file
			// again itself.
			DeleteFile(destinationFileName);
			SendFile(sourcePath, destinationFileName);
			MakeBoot(destinationFileName);
		}

		private static byte[] ReadFile(string path)
		{
			try
			{
				// Any read exception is logged and turned into null, which callers treat like an
				// empty file.
				return File.ReadAllBytes(path);
			}
			catch (Exception ex)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", new object[2]
				{
					path,
					ex.Message
				});
				return null;
			}
		}

		private void SendFile(string sourcePath, string destinationFileName)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "SendFile dsp srcFilePath=" + sourcePath + ", destFileName=" + destinationFileName);
			byte[] data = ReadFile(sourcePath);
			// An unreadable file gives zero bytes, so nothing is sent.
			int remaining = ((data != null) ? data.Length : 0);
			int offset = 0;
			while (remaining > 0)
			{
				// Each message has room for a 1,048,576-byte chunk plus 1024 further bytes for the
				// file name and length.
				TxMessage txMessage = TxMessage.Allocate(20, 1049600);
				txMessage.AddString(destinationFileName);
				int chunkLength;
				// Example: 2,500,000 bytes go out as chunks of 1,048,576, 1,048,576 and 402,848
				// bytes, each message naming the same destination file.
				if (remaining >= 1048576)
				{
					chunkLength = 1048576;
				}
				else
				{
					chunkLength = remaining;
				}
				txMessage.AddInt(chunkLength);
				txMessage.AddBytes(data, offset, chunkLength);
				offset += chunkLength;
				remaining -= chunkLength;
				connection.SendMessage(txMessage, expectResponse: true);
			}
		}

		private void DeleteFile(string fileName)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "DeleteFile dsp fileName=" + fileName);
			TxMessage txMessage = TxMessage.Allocate(22, 128);
			txMessage.AddString(fileName);
			connection.SendMessage(txMessage, expectResponse: true);
		}

		private void MakeBoot(string fileName)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "MakeBoot dsp fileName=" + fileName);
			TxMessage txMessage = TxMessage.Allocate(21, 128);
			txMessage.AddString(fileName);
			connection.SendMessage(txMessage, expectResponse: true);
		}
	}
}
