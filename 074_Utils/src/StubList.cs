/*
 * Caches one ConfigManager per file name, so each name gets a single shared instance.
 * SelectPartition checks the cache under a lock and otherwise builds a manager, calls its
 * CheckPartition and stores it. CloneDevice does the same for the executable's default ini name.
 * The static CheckPartition starts one background task per cached manager that calls DeployAddin
 * and writes any exception to the console.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Cache of loaded ini files.
    /// </summary>
    public static class StubList
    {
        private static readonly Dictionary<string, ConfigManager> iniFiles = new Dictionary<string, ConfigManager>();

        public static ConfigManager CloneDevice()
        {
            // Default settings file is named after ProcessUtil.ExecutableName with an ".ini"
            // extension.
            return SelectPartition(ProcessUtil.ExecutableName + ".ini");
        }

        public static ConfigManager SelectPartition(string currentFilter)
        {
            lock (iniFiles)
            {
                if (iniFiles.TryGetValue(currentFilter, out var configManager))
                    return configManager;

                configManager = new ConfigManager(currentFilter);
                configManager.CheckPartition();
                // Keys use the default string comparer, so names differing only in case get
                // separate managers.
                iniFiles.Add(currentFilter, configManager);
                return configManager;
            }
        }

        public static void CheckPartition()
        {
            foreach (var configManager in iniFiles.Values)
                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("SaveIniFiles");
                        configManager.DeployAddin();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("IniFileManager: SaveIniFiles: Exception: {0}", ex);
                        // The exception is rethrown only when this ProcessUtil setting is on;
                        // otherwise it is just written to the console.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                });
        }
    };
}
