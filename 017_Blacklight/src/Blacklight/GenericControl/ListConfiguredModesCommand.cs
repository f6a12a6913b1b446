/*
 * Registers the LiSt command, which prints the configured BlacklightPortMode of each primary
 * controller. Primary controllers are numbered from 0 in enumeration order, and secondary
 * controllers get no number. SetConfiguredModeCommand filters the same way, so the indices printed
 * here are the ones it accepts for the same collection. Execute catches any exception and prints
 * its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight.GenericControl
{
  internal class ListConfiguredModesCommand
  {
    private readonly IEnumerable<BlacklightPortController> controllers;

    public ListConfiguredModesCommand(CmdLevel cmdLevel, IEnumerable<BlacklightPortController> controllers)
    {
      this.controllers = controllers;
      cmdLevel.AddCmd(new Cmd("LiSt", "List the Configured BlacklightPortMode for all blacklight ports.", Execute));
    }

    private void Execute(UserArgumentValues arguments)
    {
      try
      {
        ListConfiguredModes(arguments);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode.: {0}", ex.Message);
      }
    }

    public void ListConfiguredModes(UserArgumentValues arguments)
    {
      int index = 0;
      var modes = new Dictionary<int, BlacklightPortMode>();

      // Only primary controllers take an index, so secondary controllers in between do not shift
      // the numbering.
      foreach (BlacklightPortController controller in controllers.Where(c => c is PrimaryBlacklightPortController))
      {
        // The cast holds because a PrimaryBlacklightPortController can only be built with a
        // PrimaryBlacklightPortDriver. Any exception thrown while reading the mode ends the
        // listing and is reported by Execute.
        var mode = ((PrimaryBlacklightPortDriver) controller.Driver).ConfiguredBlacklightPortMode.BlacklightPortMode;
        modes.Add(index++, mode);
      }

      PrintModes(modes);
    }

    public void PrintModes(Dictionary<int, BlacklightPortMode> modes)
    {
      // Keys were added from 0 upward with no removals, one line per primary controller.
      foreach (int index in modes.Keys)
      {
        BlacklightPortMode mode = modes[index];
        Console.WriteLine(String.Format("BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}", index, mode));
      }
    }
  }
}
