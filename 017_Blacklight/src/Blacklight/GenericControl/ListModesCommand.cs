/*
 * Registers the "LiSt Modes" command, which prints the string that
 * BlacklightPortModeHelper.DisplayValidConfiguredModes returns. Any exception is caught and its
 * message printed.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.GenericControl
{
  internal class ListModesCommand
  {
    public ListModesCommand(CmdLevel cmdLevel)
    {
      cmdLevel.AddCmd(new Cmd("LiSt Modes", "List all entries of enum BlacklightPortMode.", Execute));
    }

    private static void Execute(UserArgumentValues arguments)
    {
      try
      {
        ListModes(arguments);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Encountered an error listing all entries of enum BlacklightPortMode.: {0}", ex.Message);
      }
    }

    /// <summary>
    /// The arguments are ignored; the output depends only on the helper.
    /// </summary>
    public static void ListModes(UserArgumentValues arguments)
    {
      PrintModes();
    }

    public static void PrintModes()
    {
      Console.WriteLine(String.Format("BlacklightPortMode enum entries: {0}",
                                      BlacklightPortModeHelper.DisplayValidConfiguredModes()));
    }
  }
}
