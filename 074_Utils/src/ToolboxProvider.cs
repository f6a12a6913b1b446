/*
 * Loads and saves ServerOptions in ProcessUtil.cfg under ConditionInvoker.DisconnectPackage, using
 * FileSerializableObject. Failures are written to the console instead of being thrown.
 * ResolveCommand returns null when the file is missing or cannot be read, and the save methods
 * return false on error. AddDrive writes to the standard path. FreeClient writes elsewhere but
 * refuses any path that resolves to the standard file.
 */
using System;
using System.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
  internal static class ToolboxProvider {
    private const string currentCategory = "ProcessUtil";
    private static readonly string generatorHeader;

    static ToolboxProvider() {
      // The path is computed once, when the type is first used.
      generatorHeader = Path.Combine(ConditionInvoker.DisconnectPackage, "ProcessUtil.cfg"); 
    }

    public static string FormatAction => generatorHeader;

    public static ServerOptions ResolveCommand() {
      try {
        if (File.Exists(generatorHeader))
          return FileSerializableObject<ServerOptions>.AddDisk(generatorHeader);
      } catch (Exception error) {
        Console.WriteLine("Error: failed reading ProcessUtil development settings from file:\n{0}", error);
      }
      return null;
    }

    public static bool AddDrive(ServerOptions currentCategory) => FreeClientInternal(currentCategory, generatorHeader);

    public static bool FreeClient(ServerOptions currentCategory, string generatorHeader) {
      // Full paths are compared ordinally on Unix and case-insensitively elsewhere. Relative or
      // differently cased spellings of the standard file are therefore refused as well.
      if (string.Equals(Path.GetFullPath(generatorHeader), Path.GetFullPath(ToolboxProvider.generatorHeader), System.Environment.OSVersion.Platform == System.PlatformID.Unix ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("Specified backup file path is equivalent to the standard file path", "filePath");

      return FreeClientInternal(currentCategory, generatorHeader);
    }

    private static bool FreeClientInternal(ServerOptions currentCategory, string generatorHeader) {
      try {
        FileSerializableObject<ServerOptions>.DisposeTemplate(currentCategory, generatorHeader);
        return true;
      } catch (Exception error) {
        Console.WriteLine("Error: encountered exception writing global settings to {0}:\n{1}", generatorHeader, error);
      }
      return false;
    }
  }
}
