/*
 * Keeps one ServerCollectionServerLayout per file name in a static dictionary. LoadPage derives a
 * name from the executable and goes through SearchPartition, which creates and loads an entry on
 * its first request. DeployIcon later writes every cached entry back, each on its own background
 * task.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using PRIRORA.UtilsLib;

    public static class ConnectionLoaderServerLayout
    {
        /// <summary>
        /// Maps file name to its loaded settings; the dictionary also serves as the lock object in
        /// SearchPartition.
        /// </summary>
        private static Dictionary<string, ServerCollectionServerLayout> iniFiles =
            new Dictionary<string, ServerCollectionServerLayout>();

        public static ServerCollectionServerLayout LoadPage()
        {
            string filename;

            filename = ProcessUtil.ExecutableName + ".ini";
            return SearchPartition(filename);
        }

        /// <summary>
        /// One instance is cached per file name, and the file is loaded only on first request.
        /// Lookup and add run under a lock on the dictionary.
        /// </summary>
        public static ServerCollectionServerLayout SearchPartition(string filename)
        {
            lock (iniFiles)
            {
                ServerCollectionServerLayout value;

                if (ConnectionLoaderServerLayout.iniFiles.TryGetValue(filename, out value))
                {
                    return value;
                }

                value = new ServerCollectionServerLayout(filename);
                // The boolean from PrintStub is ignored, so a missing or unreadable file still
                // yields an empty instance that stays cached.
                value.PrintStub();
                ConnectionLoaderServerLayout.iniFiles.Add(filename, value);
                return value;
            }
        }

        public static void DeployIcon()
        {
            foreach (var item in ConnectionLoaderServerLayout.iniFiles.Values)
            {
                // A local copy, so each task's lambda captures its own instance.
                var i = item;
                // Tasks are started and not awaited, so DeployIcon returns while saves may still
                // be running, and their order is not fixed.
                Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("SaveIniFiles");
                            i.DisconnectAspect();
                        }
                        catch (Exception value)
                        {
                            // Exceptions are written to the console and go no further.
                            Console.WriteLine("InifileManager.saveIniFiles: {0}", value);
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
            }
        }
    }
}
