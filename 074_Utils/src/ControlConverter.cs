/*
 * Keeps one ConfigStack per file path in a static dictionary. Each is created and has ListView
 * called on first request, and the same instance is returned on later requests. The parameterless
 * accessor uses the executable name plus ".ini". ListView starts one background task per cached
 * file to run its CleanFunction. Exceptions are written to the console and rethrown only when
 * unhandled exceptions are set to end the process.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib {
  /// <summary>open ini files manager with central changes saving</summary>
  public static class ControlConverter {
    #region Static and Readonly Fields

    [NotNull]
    private static readonly Dictionary<string, ConfigStack> openFiles =
      new Dictionary<string, ConfigStack>();

    #endregion

    #region Public Methods and Operators

    [CanBeNull]
    public static ConfigStack CleanEditor() {
      return PublishProject(PRIRORA.UtilsLib.ProcessUtil.ExecutableName + ".ini");
    }

    [CanBeNull]
    public static ConfigStack PublishProject([NotNull] string userDataMap) {
      ConfigStack iniFile;
      // The key is the exact path string, so differently spelled paths to one file get separate
      // instances.
      if (openFiles.TryGetValue(userDataMap, out iniFile)) {
        return iniFile;
      }

      iniFile = new ConfigStack(userDataMap);
      iniFile.ListView();
      // Cached only after ListView returns, so a throwing ListView leaves nothing cached.
      openFiles.Add(userDataMap, iniFile);
      return iniFile;
    }

    public static void ListView() {
      foreach (var iniFile in openFiles.Values) {
        // Tasks are not awaited; this method returns before any save finishes.
        Task.Run(
          () => {
            try {
              ThreadManager.AddAndSetDebugName("SaveIniFiles");
              iniFile.CleanFunction();
            }
            catch (Exception ex) {
              Console.WriteLine("IniFileManager: SaveIniFiles: Exception: {0}", ex);
              if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) {
                // Rethrowing inside Task.Run faults that task rather than the caller.
                throw;
              }
            }
            finally {
              ThreadManager.ClearDebugName();
            }
          });
      }
    }

    #endregion
  }
}
