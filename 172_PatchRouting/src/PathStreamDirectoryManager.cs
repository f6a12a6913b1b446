using System;

using PRIRORA.CmdInterp;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
	/// <summary>
	/// Class that creates the Export command in the Cmd Interpreter
	/// </summary>
	class PathStreamDirectoryManager
	{
		private const string CommandName = "EXPort";
		private const string CommandDescription = "Export a CSV to provided File Path.";
		private const string FilePathArgument = "FilePath";
		private const string FilePathDescription = "Path to CSV File";

		/// <shortdesc>
		/// Factory method to create the CmdBase.
		/// </shortdesc>
		internal CmdBase DisconnectEditor()
		{
			CmdBase export = new Cmd(CommandName, CommandDescription, OnExport,
									new OptionalArgument(FilePathArgument, FilePathDescription));

			return export;
		}

		/// <shortdesc>
		///Reads in a command line and forwards to the PatchRoutingExporter.
		/// </shortdesc>
		private void OnExport(UserArgumentValues command)
		{
			// An argument that is missing or empty falls back to Patching.csv in the config
			// directory.
			string filePath = null;

			if (!command.GetValueForArgument(FilePathArgument, out filePath) || filePath.Length == 0)
			{
				Console.WriteLine("Exporting to default file path");
				filePath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
			}

			new PatchRoutingExporter().BatchBuildServer(filePath);
		}
	}
}
