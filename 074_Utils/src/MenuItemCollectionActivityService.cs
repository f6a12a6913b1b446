/*
 * Loads and saves a GlobalSettings object as XML at a fixed path, built once from
 * SystemFilePaths.ConfigFileDir and the program name. Loading, saving and backing up all run
 * through FileSerializableObject. Exceptions are caught and printed to the console, and the result
 * comes back as null or false. The one exception that reaches callers is the ArgumentException
 * from the backup writer, when its target resolves to the standard path.
 */
using PRIRORA.UtilsLib;

using System.IO;
using System;

namespace PRIRORA.UtilsLib
{
    static class MenuItemCollectionActivityService
    {
        const string ProgramName = "ProcessUtil";

        static readonly String settingsFilePath;

        static MenuItemCollectionActivityService()
        {
            // The static constructor runs once before first use, so the path, ending in
            // "ProcessUtil.cfg", stays fixed for the life of the process.
            settingsFilePath = Path.Combine( SystemFilePaths.ConfigFileDir, ProgramName + ".cfg" );
        }

        public static string LoadActivity
        {
            get { return settingsFilePath; }
        }

        public static
        GlobalSettings IncreaseAction()
        {
            try
            {
                // A missing file returns null without any message, the same result as a failed
                // read.
                if ( File.Exists( settingsFilePath ) )
                {
                    return FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer( settingsFilePath );
                }
            }
            catch ( Exception ex )
            {
                Console.WriteLine( "Error: failed reading {0} development settings from file:\n{1}", ProgramName, ex );
            }

            return null;
        }

        public static
        bool CloseStub( GlobalSettings settings )
        {
            return WriteSettings( settings, settingsFilePath );
        }

        public static
        bool QuoteOptions( GlobalSettings settings, string filePath )
        {
            // Both paths are resolved to full paths first, so a relative and an absolute spelling
            // of the standard file are both rejected. When the platform reports Unix, letter case
            // matters. Otherwise a path that differs only in case counts as the standard file.
            if( string.Equals( Path.GetFullPath( filePath ), Path.GetFullPath( settingsFilePath ), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase ) )
                throw new ArgumentException( "Specified backup file path is equivalent to the standard file path", "filePath" );

            return WriteSettings( settings, filePath );
        }

        static
        bool WriteSettings( GlobalSettings settings, string filePath )
        {
            try
            {
                FileSerializableObject<GlobalSettings>.SerializeViaXmlSerializer( settings, filePath );
                return true;
            }
            catch ( Exception ex )
            {
                // The error names the target path, so the log shows whether a standard save or a
                // backup failed.
                Console.WriteLine( "Error: encountered exception writing global settings to {0}:\n{1}", filePath, ex );
            }

            return false;
        }
    }
}
