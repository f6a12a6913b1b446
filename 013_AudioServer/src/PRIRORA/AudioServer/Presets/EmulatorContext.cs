using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using AudioServer;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.Platform.FileSystem;

namespace PRIRORA.AudioServer.Presets
{
	/// <summary>
	/// Base of the preset directory converters (written from its caller ProjectCollection and from
	/// PresetManager, which registers the preset folders with it): every preset archive of a
	/// registered folder older than the current archive version gets its type metadata loaded,
	/// converted and saved by the subclass, and its archive metadata raised to the current version.
	/// Converted files are kept in the folder's PresetConversionHistory so each is converted once.
	/// </summary>
	internal abstract class EmulatorContext
	{
		protected static readonly SeverityTraceSource nameToken = new SeverityTraceSource("PresetConverter");

		public const string HistoryFile = "PresetConversionHistory.xml";
		private const string PresetExtension = ".preset";

		private readonly List<string> m_topLevelDirectories = new List<string>();

		protected EmulatorContext()
		{
		}

		/// <summary>
		/// Converts the presets of a folder: a top-level folder with all its sub folders, a folder
		/// reported later only itself. The history is kept in the top-level folder that holds it.
		/// </summary>
		public void IncreaseProject(string directory, bool topLevel)
		{
			if (!Directory.Exists(directory))
			{
				return;
			}
			if (topLevel && !m_topLevelDirectories.Contains(directory))
			{
				m_topLevelDirectories.Add(directory);
			}
			string root = m_topLevelDirectories.FirstOrDefault(d => directory.StartsWith(d, StringComparison.OrdinalIgnoreCase)) ?? directory;
			string historyPath = Path.Combine(root, HistoryFile);
			PresetConversionHistory history = PageInvoker.BatchBuildGroup<PresetConversionHistory>(historyPath) ?? new PresetConversionHistory();

			bool changed = false;
			foreach (string file in Directory.GetFiles(directory, "*" + PresetExtension, topLevel ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
			{
				if (history.ContainsMappingKey(file))
				{
					continue;
				}
				try
				{
					ConvertPreset(file);
					history.AddRootlessMappingPair(file, file);
					changed = true;
				}
				catch (Exception e)
				{
					nameToken.TraceEvent(TraceEventType.Error, 0, $"IncreaseProject: cannot convert '{file}': {e.Message}");
				}
			}
			if (changed)
			{
				PageInvoker.ReduceProcess(historyPath, history);
			}
		}

		private void ConvertPreset(string file)
		{
			string tempDir = FileSystemFuncs.CreateTempDirectory();
			try
			{
				FileSystemFuncs.UnZip(file, tempDir);
				PresetMetadata metadata = PageInvoker.ResolveTreeNode(tempDir);
				if (metadata.DataMajorVersion == PresetMetadata.CurrentMajorVersion &&
					metadata.DataMinorVersion >= PresetMetadata.CurrentMinorVersion)
				{
					return;
				}
				nameToken.TraceEvent(TraceEventType.Information, 0,
					$"Converting preset '{file}' from data version {metadata.DataMajorVersion}.{metadata.DataMinorVersion}");

				PresetTypeMetadata presetTypeMetadata = ReplacePage(tempDir, metadata);
				DeployCommand(tempDir, UpdateStub(presetTypeMetadata));

				metadata.DataMajorVersion = PresetMetadata.CurrentMajorVersion;
				metadata.DataMinorVersion = PresetMetadata.CurrentMinorVersion;
				PresetMetadata.SerializeViaXmlSerializer(metadata, Path.Combine(tempDir, PageInvoker.lockPosition));

				string notes = FileSystemFuncs.GetComment(file);
				File.Delete(file);
				FileSystemFuncs.Zip(file, tempDir, notes);
			}
			finally
			{
				FileSystemFuncs.ForceDeleteDir(tempDir);
			}
		}

		protected abstract void DeployCommand(string presetDirectory, PresetTypeMetadata presetTypeMetadata);

		protected abstract PresetTypeMetadata ReplacePage(string presetDirectory, PresetMetadata presetMetadata);

		protected abstract PresetTypeMetadata UpdateStub(PresetTypeMetadata oldPresetMetadata);
	}
}
