/*
 * Loads and saves GlobalSettings as XML in ProcessUtil.cfg under SystemFilePaths.ConfigFileDir;
 * the static constructor fixes that path once and ShowNetwork exposes it. AttachWindow returns
 * null when the file is missing or unreadable, printing the exception in the second case.
 * CopyBuilder writes to the standard path and RegisterTreeNode to any other path. Both go through
 * OpenCondition, which turns any exception into a printed error and false.
 */
using System;
using System.IO;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestUtils
{
    static class PluginAttributeToolbarProvider
    {
        private const string lockCache = "ProcessUtil";
        private static readonly string lastLog;

        static PluginAttributeToolbarProvider()
        {
            lastLog = Path.Combine(SystemFilePaths.ConfigFileDir, lockCache + ".cfg");
        }
        public static string ShowNetwork { get { return lastLog; } }

        public static GlobalSettings AttachWindow()
        {
            try
            {
                if (File.Exists(lastLog))
                {
                    return FileSerializableObject<GlobalSettings>.DeserializeViaXmlSerializer(lastLog);
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error: failed reading {0} development settings from file:\n{1}", lockCache, exc);
            }
            return null;
        }

        public static bool CopyBuilder(GlobalSettings lockCache)
        {
            return OpenCondition(lockCache, lastLog);
        }

        public static bool RegisterTreeNode(GlobalSettings lockCache, string lastLog)
        {
            // Both paths are fully resolved before comparing, and case matters only on Unix, so on
            // Windows "PROCESSUTIL.CFG" in that folder still throws.
            if (string.Equals(Path.GetFullPath(lastLog), Path.GetFullPath(PluginAttributeToolbarProvider.lastLog), Environment.OSVersion.Platform == PlatformID.Unix ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");
            return OpenCondition(lockCache, lastLog);
        }

        private static bool OpenCondition(GlobalSettings lockCache, string lastLog)
        {
            try
            {
                FileSerializableObject<GlobalSettings>.SerializeViaXmlSerializer(lockCache, lastLog);
                return true;
            }
            catch (Exception exc)
            {
                Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", lastLog, exc);
            }
            return false;
        }
    }
}
