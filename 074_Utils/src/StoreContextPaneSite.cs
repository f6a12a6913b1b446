/*
 * Caches one settings store per file name, creating and loading each on first request so later
 * requests share the instance; RebuildNode asks for the executable name plus ".ini". SearchServer
 * saves each cached store on its own background task without waiting, logging failures to the
 * console.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib;

public static class StoreContextPaneSite
{
    static readonly Dictionary<string, ProjectStackPaneSite?> moduleList = new();

    public static ProjectStackPaneSite RebuildNode()
    {
        var iniName = ProcessUtil.ExecutableName + ".ini";
        return DetachMenu(iniName);
    }

    public static ProjectStackPaneSite DetachMenu(string childHandler)
    {
        if (moduleList.TryGetValue(childHandler, out var ini))
        {
            return ini;
        }

        ini = new ProjectStackPaneSite(childHandler);
        // The load result is ignored, so a missing file still caches an empty store that a later
        // save will write.
        ini.OrderDisk();
        moduleList.Add(childHandler, ini);
        return ini;
    }

    /// <summary>
    ///  Saves all open ini files.
    /// </summary>
    /// <returns></returns>
    public static void SearchServer()
    {
        foreach (var ini in moduleList.Values)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("SaveIniFiles");
                    ini.RebuildStore();
                }
                catch (Exception e)
                {
                    Console.WriteLine("InifileManager.saveIniFiles: {0}", e);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }
    }
}
