using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Wrapper for ProcessUtil.WriteGlobalSettingsToConfigurationFile. 
  /// Accepts an optional argument FilePath.  Call with no arguments to write to the default configuration file.
  /// </summary>
  /// <example>
  /// Write -filePath "c:\mydefault.config" 
  /// or
  /// Write
  /// </example>
  internal sealed class WriteGlobalSettingsCommand
  {
    const string FilePathArgument = "filePath";

    public CmdBase Command
    {
      get
      {
        return new Cmd("Write", string.Format("Writes configurable properties of {0}", typeof(ProcessUtil)), WriteSettings,
                          new Argument[] { new OptionalArgument(FilePathArgument,
                            "Optional path of the file to write to; omit to create/overwrite the standard config file.", new object[0]) }
              );
      }
    }

    static void WriteSettings(UserArgumentValues argumentValues)
    {
      string filePath;

      // A missing argument becomes null, which selects the standard configuration file.
      if (!argumentValues.GetValueForArgument(FilePathArgument, out filePath))
        filePath = null;

      if (ProcessUtil.WriteGlobalSettingsToConfigurationFile(filePath))
        Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
      else
        Console.WriteLine("ERROR: failed to write global settings to file.");
    }
  }
}
