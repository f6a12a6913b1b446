/*
 * Registers the Set command, which takes a primary-controller index and a mode. It writes the mode
 * to that controller driver's configured BlacklightPortMode. The index is looked up among primary
 * controllers in enumeration order. The mode is checked against the currently valid configured
 * modes before anything is written. Errors are printed by Execute, and an index that is out of
 * range is reported by GetController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.CmdInterp;
using PRIRORA.Blacklight;

namespace Blacklight.GenericControl
{
  internal class SetConfiguredModeCommand
  {
    private readonly IEnumerable<BlacklightPortController> controllers;

    public SetConfiguredModeCommand(CmdLevel cmdLevel, IEnumerable<BlacklightPortController> controllers)
    {
      this.controllers = controllers;
      // Computed once for the help text; SetConfiguredMode checks against ValidConfiguredModes
      // again on each call, so that check holds even if the set changes after registration.
      string validModes = BlacklightPortModeHelper.DisplayValidConfiguredModes();

      Argument[] arguments =
          new Argument[]
            {
                new MandatoryArgument("index",
                                      "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new MandatoryArgument("mode",
                                      String.Format(
                                          "Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: {0}.",
                                          validModes))
            };

      cmdLevel.AddCmd(new Cmd("Set", "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.", Execute, arguments));
    }

    private void Execute(UserArgumentValues arguments)
    {
      try
      {
        SetConfiguredMode(arguments);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: {0}", ex.Message);
      }
    }

    public void SetConfiguredMode(UserArgumentValues arguments)
    {
      int index;
      arguments.GetInt32ValueForArgument("index", out index);

      BlacklightPortMode mode;
      arguments.GetEnumValueForArgument("mode", out mode);

      // Looked up among primary controllers only, so the number picks the port the List command
      // shows.
      BlacklightPortController controller = GetController(index);

      if (controller == null)
      {
        return;
      }

      // The controller lookup runs first, so a bad index is reported and stops the command before
      // the mode is checked.
      if (!BlacklightPortModeHelper.ValidConfiguredModes().Contains(mode))
      {
        Console.WriteLine(String.Format("BlacklightPortMode: {0} is not currently valid.", mode));
        return;
      }

      var primaryController = controller as PrimaryBlacklightPortController;

      // The index only reaches primary controllers.
      if (primaryController != null)
      {
        ((PrimaryBlacklightPortDriver) primaryController.Driver).ConfiguredBlacklightPortMode.BlacklightPortMode = mode;
        Console.WriteLine(String.Format("Updating BlacklightPortController at index {0} to BlacklightPortMode.{1}", index,
                                        mode));
      }
    }

    private BlacklightPortController GetController(int index)
    {
      BlacklightPortController controller;

      try
      {
        // ElementAt throws ArgumentOutOfRangeException for a negative index or one past the end;
        // for example, with two primary controllers, index 2 prints the message and returns null.
        // Other exceptions propagate to Execute.
        controller = controllers.Where(c => c is PrimaryBlacklightPortController).ElementAt(index);
      }
      catch (ArgumentOutOfRangeException)
      {
        controller = null;
        Console.WriteLine(String.Format("BlacklightPortController at index {0} does not exist.", index));
      }

      return controller;
    }
  }
}
