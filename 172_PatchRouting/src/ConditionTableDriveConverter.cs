using System;

using PRIRORA.TalbeVik;
using PRIRORA.CmdInterp;
using PRIRORA.PatchRouting;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
	/// <summary>
	/// This class is responsible for 
	/// - importing PatchRouting config files from CSV through a CmdInterp command.
	/// </summary>
	internal class ConditionTableDriveConverter
	{
        #region -- Fields/forms -- //

        private const string CmdName = "IMPort"; 
        // Command
        private const string CmdDescription = "Import a CSV at provided File Path.";
        // Description of the command within the CmdInterp
        private const string PathArgName = "FilePath";
        // Path argument of the command
        private const string PathArgDescription = "Path to CSV File";
        // Description of the argument

        #endregion -- Fields/forms -- //

        #region Constructor

        public ConditionTableDriveConverter()
		{
		}

		#endregion Constructor

        #region CmdInterp
        /// <summary>
        /// Initializes a Command defined by the CmdInterp 
        /// for importing the PatchRouting configuration file for patching
        /// </summary>
        /// <returns> A "Cmd" object defined by CmdInterp </returns>
        internal CmdBase SortVector()
        {
            // The path argument is optional so the command also works with no path, using the
            // default file.
            return new Cmd(CmdName, CmdDescription, new CmdArgsDelegate(ImportFile),
                new OptionalArgument(PathArgName, PathArgDescription));
        }

        /// <summary>
        /// Default configuration import
        /// </summary>
        /// <param name="argValues"></param>
        private void ImportFile(UserArgumentValues argValues)
        {
            // A missing argument and an empty one are treated alike; both fall back to the default
            // file in the config directory.
            if (argValues.GetValueForArgument(PathArgName, out string arg) == false || arg.Length == 0)
            {
                Console.WriteLine("Importing from default file path");
                // The default file is always Patching.csv directly under the config directory,
                // joined with a backslash separator.
                arg = SystemFilePaths.ConfigFileDir + @"\Patching.csv";
            }

            // A new importer is created for every call, so no importer state carries over between
            // imports.
            new PatchRoutingImporter().SortVector(arg);
        }

        #endregion CmdInterp
    }
}
