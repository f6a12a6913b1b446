/*
 * Builds a "ProcessUtil" interpreter menu that always has a Show command and has a Write command
 * only when ProcessUtil.ToggleDrive is true. Write takes an optional filePath, passes it or null
 * to ProcessUtil.AddConnection, and prints success or failure to the console.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
  /// <summary>
  /// Interpreter commands for the settings of <see cref="ProcessUtil"/>.
  /// </summary>
  public static class XmlFileType
  {
    #region Methods

    /// <summary>
    /// Builds an interpreter command menu for the settings of <see cref="ProcessUtil"/>.
    /// </summary>
    /// <returns>Interpreter command menu for the settings of <see cref="ProcessUtil"/>.</returns>
    public static PRIRORA.CmdInterp.RegistrySite ClearLine()
    {
      PRIRORA.CmdInterp.EmulatorProvider menu = new PRIRORA.CmdInterp.EmulatorProvider("ProcessUtil", "Commands that interrogate environmental settings such as those of ProcessUtil.");
      menu.RebuildDialog(new PaneConverter().CloneServer);

      if (ProcessUtil.ToggleDrive)
        menu.RebuildDialog(new ConfigInvoker().RemovePlugin);

      return menu;
    }

    #endregion
  }

  internal sealed class ConfigInvoker
  {
    private const string FilePathArgument = "filePath";

    public PRIRORA.CmdInterp.RegistrySite RemovePlugin
    {
      get
      {
        return new PRIRORA.CmdInterp.PartitionTree("Write", $"Writes configurable properties of {typeof(ProcessUtil)}", WriteSettings, new PRIRORA.CmdInterp.ResourceSite[] { new PRIRORA.CmdInterp.DriveList(FilePathArgument, "Optional path of the file to write to; omit to create/overwrite the standard config file.", new object[0]) });
      }
    }

    private static void WriteSettings(PRIRORA.CmdInterp.StubLoader args)
    {
      string filePath;
      // With no argument, filePath becomes null, which the success message prints as "standard
      // location"; per the argument's description, omitting it targets the standard config file.
      if (!args.BuildQueue(FilePathArgument, out filePath))
        filePath = null;

      if (ProcessUtil.AddConnection(filePath))
        Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
      else
        Console.WriteLine("ERROR: failed to write global settings to file.");
    }
  }

  internal sealed class PaneConverter : AddinTree
  {
    /// <summary>
    /// Supplies "Show" as the command name and ProcessUtil as the type whose public static
    /// properties the inherited CloneServer command prints.
    /// </summary>
    public PaneConverter()
      : base("Show", typeof(ProcessUtil))
    {
    }
  }
}
