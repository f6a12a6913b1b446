using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib {

	/// <summary>
	///  Reads and writes the ProcessUtil development settings file.
	/// </summary>
	internal static class ProcessUtilSettingsFile {
		private const string ProgramName = "ProcessUtil";
		private static readonly string filePath;

		static ProcessUtilSettingsFile() {
			// The path is computed once, on first use of the class, and stays fixed afterwards.
			filePath = global::System.IO.Path.Combine(global::PRIRORA.UtilsLib.SystemFilePaths.ConfigFileDir, ProgramName + ".cfg");
		}

		/// <summary>
		///  Gets the standard settings file path.
		/// </summary>
		public static string FilePath {
			get {
				return filePath;
			}
		}

		/// <summary>
		///  Loads the settings from the standard file, or returns null when it does not exist or cannot be read.
		/// </summary>
		public static global::PRIRORA.UtilsLib.GlobalSettings Load() {
			try {
				// A missing file gives null with no message. Only read or deserialize errors are
				// logged.
				if (global::System.IO.File.Exists(filePath))
					return global::PRIRORA.UtilsLib.FileSerializableObject<global::PRIRORA.UtilsLib.GlobalSettings>.DeserializeViaXmlSerializer(filePath);
			}
			catch (global::System.Exception exception) {
				// Read errors are written to the console and never rethrown, so callers cannot
				// tell a missing file from a bad one.
				global::System.Console.WriteLine("Error: failed reading ProcessUtil development settings from file:\n{0}", exception);
			}
			return null;
		}

		/// <summary>
		///  Writes the settings to the standard file.
		/// </summary>
		public static bool Save(global::PRIRORA.UtilsLib.GlobalSettings settings) {
			return Write(settings, filePath);
		}

		/// <summary>
		///  Writes the settings to a backup file that must differ from the standard file.
		/// </summary>
		public static bool SaveBackup(global::PRIRORA.UtilsLib.GlobalSettings settings, string filePath) {
			// Both paths are resolved to absolute form first, so a relative path that points at
			// the standard file is still rejected. Letter case is ignored except on Unix, where
			// it tells files apart. An empty or malformed path makes GetFullPath throw before
			// anything is written.
			if (string.Equals(global::System.IO.Path.GetFullPath(filePath), global::System.IO.Path.GetFullPath(ProcessUtilSettingsFile.filePath), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase))
				throw new global::System.ArgumentException("Specified backup file path is equivalent to the standard file path", nameof(filePath));
			return Write(settings, filePath);
		}

		private static bool Write(global::PRIRORA.UtilsLib.GlobalSettings settings, string filePath) {
			try {
				global::PRIRORA.UtilsLib.FileSerializableObject<global::PRIRORA.UtilsLib.GlobalSettings>.SerializeViaXmlSerializer(settings, filePath);
				return true;
			}
			catch (global::System.Exception exception) {
				// Failures are reported only through the false return and this console message.
				global::System.Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", filePath, exception);
			}
			return false;
		}
	}


	/// <summary>
	///  Base class whose service access is not supported.
	/// </summary>
	internal abstract class ServiceAccessBase<TService> : global::PRIRORA.UtilsLib.IAccessesService<TService> where TService : class {
		protected ServiceAccessBase() {
		}

		/// <summary>
		/// These explicit implementations can only be reached through the interface, and every call
		/// throws.
		/// </summary>
		bool global::PRIRORA.UtilsLib.IAccessesService<TService>.AccessService(global::System.Action<TService> action) {
			throw new global::System.NotSupportedException();
		}

		T0 global::PRIRORA.UtilsLib.IAccessesService<TService>.AccessService<T0>(global::System.Func<TService, T0> function) {
			throw new global::System.NotSupportedException();
		}
	}


	/// <summary>
	///  Base class whose deep cloning is not supported.
	/// </summary>
	internal abstract class DeepCloneableBase : global::PRIRORA.UtilsLib.IDeepCloneable {
		protected DeepCloneableBase() {
		}

		public object DeepClone() {
			throw new global::System.NotSupportedException();
		}
	}


	/// <summary>
	///  Base class whose sequenced file path composition is not supported.
	/// </summary>
	internal abstract class SequencedFilePathComposerBase : global::PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths {
		protected SequencedFilePathComposerBase() {
		}

		global::System.Collections.Generic.IEnumerable<ulong> global::PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths.InitialSequenceNumbers {
			get {
				throw new global::System.NotSupportedException();
			}
		}

		string global::PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths.ComposeFilePath(ulong sequenceNumber) {
			throw new global::System.NotSupportedException();
		}
	}


	/// <summary>
	///  Thread-safe counter that hands out increasing numbers starting at one.
	/// </summary>
	internal sealed class SequenceCounter {
		private uint nextValue = 1u;
		private readonly object syncRoot = new object();

		public SequenceCounter() {
		}

		/// <summary>
		///  Gets the current number and advances the counter.
		/// </summary>
		public uint Next {
			get {
				uint value;
				// Reading and advancing under one lock means two callers never receive the same
				// number.
				lock (syncRoot) {
					value = nextValue;
					// In the default unchecked context this addition wraps, so after 4294967295
					// the next number handed out is 0.
					nextValue = value + 1u;
				}
				return value;
			}
		}
	}
}
