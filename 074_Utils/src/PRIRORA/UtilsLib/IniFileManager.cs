/*
 * Process-wide cache of IniFile instances keyed by file name. The first request for a name creates
 * the instance and loads it; later requests return that same object, so all callers share its
 * edits. SaveIniFiles starts one background task per cached file and returns without waiting for
 * them to finish.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
   public static class IniFileManager
   {
      #region Private class fields

      /// <summary>
      /// Keys use default case-sensitive comparison, so "A.ini" and "a.ini" give two separate
      /// instances.
      /// </summary>
      private static readonly Dictionary<string, IniFile> iniFiles = new Dictionary<string, IniFile>();

      #endregion

      #region Public methods

      public static IniFile GetProcessIniFile() => GetIniFile($"{ProcessUtil.ExecutableName}.ini");

      public static IniFile GetIniFile(string fileName)
      {
         lock (iniFiles)
         {
            IniFile ini;
            if (iniFiles.TryGetValue(fileName, out ini))
               return ini;

            ini = new IniFile(fileName);
            // The load result is ignored, so a missing or unreadable file still yields an empty
            // instance that is cached and can later be saved.
            ini.TryLoad();
            iniFiles.Add(fileName, ini);
            return ini;
         }
      }

      public static void SaveIniFiles()
      {
         foreach (var ini in iniFiles.Values)
         {
            // ReSharper disable once ObjectCreationAsStatement
            Task.Run(delegate
                     {
                        try
                        {
                           // The debug name is set inside the try so that the finally block always
                           // clears it.
                           ThreadManager.AddAndSetDebugName(nameof(SaveIniFiles));
                           // Contentious object "IniFile"
                           ini.TrySave();
                        }
                        // Catch-log-rethrow OK, if LastChance Handler set to handle all exceptions thrown by any Task at end of Task lifespan
                        catch (Exception ex)
                        {
                           Console.WriteLine($"{nameof(IniFileManager)}: {nameof(SaveIniFiles)}: Exception: {ex}");
                           // TrySave reports its own failures by returning false, which is ignored
                           // here. Any other exception is logged and swallowed, unless the flag is
                           // set, in which case it is rethrown and faults a task that nothing
                           // awaits.
                           if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                              throw;
                        }
                        finally
                        {
                           ThreadManager.ClearDebugName();
                        }
                     });
         }
      }

      #endregion
   }
}
