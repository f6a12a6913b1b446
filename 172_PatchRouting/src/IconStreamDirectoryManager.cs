using System;

using PRIRORA.CmdInterp;
using PRIRORA.PatchRouting;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
	/// <summary>
	/// Class that creates the Import command in the Cmd Interpreter
	/// </summary>
	class IconStreamDirectoryManager
	{
		private const string CommandName = "IMPort";
		private const string CommandDescription = "Import a CSV at provided File Path.";
		private const string FilePathArgument = "FilePath";
		private const string FilePathDescription = "Path to CSV File";

		/// <shortdesc>
		/// Factory method to create the CmdBase.
		/// </shortdesc>
		internal CmdBase DisconnectEditor()
		{
			CmdBase import = new Cmd(CommandName, CommandDescription, OnImport,
									new OptionalArgument(FilePathArgument, FilePathDescription));

			return import;
		}

		/// <shortdesc>
		///Reads a command line and forwards to the PatchRoutingImporter.
		/// </shortdesc>
		private void OnImport(UserArgumentValues command)
		{
			// An argument that is missing or empty falls back to Patching.csv in the config
			// directory, which is the same file Export writes by default.
			string filePath = null;

			if (!command.GetValueForArgument(FilePathArgument, out filePath) || filePath.Length == 0)
			{
				Console.WriteLine("Importing from default file path");
				filePath = SystemFilePaths.ConfigFileDir + "\\Patching.csv";
			}

			new PatchRoutingImporter().DisconnectEditor(filePath);
		}
	}
}
