using System;
using System.IO;
using PRIRORA.CmdInterp;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
	/// <summary>
	/// A command to export patching configurations.
	/// </summary>
	class ExportCommand
	{
		#region Literals

		/// <summary>
		/// The capitalised letters in the name presumably show the accepted abbreviation.
		/// </summary>
		private const string CommandName = "EXPort";
		private const string CommandDescription = "Export a CSV to provided File Path.";
		private const string FilePathArgument = "FilePath";
		private const string FilePathArgumentDescription = "Path to CSV File";

		#endregion

		/// <summary>
		/// Builder method to build the command object.
		/// </summary>
		/// <returns>The Built Command Object.</returns>
		internal CmdBase Build()
		{
			return new Cmd(
				CommandName,
				CommandDescription,
				this.Execute,
				new OptionalArgument(FilePathArgument, FilePathArgumentDescription));
		}

		/// <summary>
		/// The Command delegate implementation.
		/// </summary>
		/// <param name="arguments">The command arguments.</param>
		private void Execute(UserArgumentValues arguments)
		{
			// A missing or empty path falls back to Patching.csv in the config directory.
			if (!arguments.GetValueForArgument(FilePathArgument, out string fileString) ||
				fileString.Length == 0)
			{
				Console.WriteLine("Exporting to default file path");
				fileString = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
			}
			new PatchRoutingExporter().DisposeFunction(fileString);
		}
	}

	/// <summary>
	/// A command to import patching configurations.
	/// </summary>
	class ImportCommand
	{
		#region Literals

		/// <summary>
		/// The capitalised letters in the name presumably show the accepted abbreviation.
		/// </summary>
		private const string CommandName = "IMPort";
		private const string CommandDescription = "Import a CSV at provided File Path.";
		private const string FilePathArgument = "FilePath";
		private const string FilePathArgumentDescription = "Path to CSV File";

		#endregion

		/// <summary>
		/// Builder method to build the command object.
		/// </summary>
		/// <returns>The Built Command Object</returns>
		internal CmdBase Build()
		{
			return new Cmd(
				CommandName,
				CommandDescription,
				this.Execute,
				new OptionalArgument(FilePathArgument, FilePathArgumentDescription));
		}

		/// <summary>
		/// The Command delegate implementation.
		/// </summary>
		/// <param name="arguments">The parameters</param>
		private void Execute(UserArgumentValues arguments)
		{
			// Uses the same default file as export, so a plain export followed by a plain import
			// round-trips.
			if (!arguments.GetValueForArgument(FilePathArgument, out string fileString) ||
				fileString.Length == 0)
			{
				Console.WriteLine("Importing from default file path");
				fileString = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
			}
			new PatchRoutingImporter().DisconnectBitmap(fileString);
		}
	}

	/// <summary>
	/// Provides file name handling and the templates directory for patching files.
	/// </summary>
	class PatchingFileMetadataReader : FileMetadataReader
	{
        /// <summary>
        /// Provides the name of the file without the final extension
        /// </summary>
        /// <param name="itemName">The filename including extensions</param>
        protected override string GetNameWithoutExtensions(string itemName)
        {
            // Only the last extension is removed, so "a.b.csv" becomes "a.b".
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }
        /// <summary>
        /// Implements a method that gets the directory that contains the main executable.
        /// </summary>
        /// <returns>Directory Path</returns>
        protected override string GetSystemTemplatesDirPath()
		{
			return ProcessUtil.ExecutableDirectory;
		}
	}
}
