/*
 * Adds a Set command to a command level that changes the physical port mode of one primary port
 * controller from the command line. The constructor registers the command with mandatory index and
 * mode arguments. The interpreter then calls ExecuteSetCmd, which wraps Set so any exception is
 * printed rather than passed back to the interpreter. Set reads both arguments and resolves the
 * index through GetController against the EditorDesigner entries of the shared controller
 * sequence. It then checks the mode against the modes valid at that moment and writes it to the
 * controller's driver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Blacklight.GenericControl;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace Blacklight.Cli.Method
{
    internal class DiskQueue
    {
        /// <summary>
        /// The sequence is stored as given and filtered again on every command, so each lookup sees
        /// whatever the sequence yields at that moment.
        /// </summary>
        private readonly IEnumerable<MemoryOptions> _controllers;

        public DiskQueue(CmdLevel parentCmdLevel, IEnumerable<MemoryOptions> controllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            _controllers = controllers;

            // Built once here for the help text only. Set checks validity again at run time, so
            // the modes listed in help can differ from those accepted later.
            string validModes = BlacklightPortModeHelper.DisplayValidPhysicalPortModes();

            Argument[] argumentsSet = new Argument[]
                                      {
                                          new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                                          new MandatoryArgument("mode", string.Format("Configured PhysicalPortMode to set from one of the following valid PhysicalPortModes: {0}.", validModes))
                                      };

            parentCmdLevel.AddCmd(new Cmd("Set", "Set the Configured PhysicalPortMode for the BlacklightPortController at specified index.", ExecuteSetCmd, argumentsSet));
        }

        private void ExecuteSetCmd(UserArgumentValues argumentValues)
        {
            try
            {
                Set(argumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error setting Configured PhysicalPortMode: {0}", e.Message);
            }
        }

        public void Set(UserArgumentValues argumentValues)
        {
            int index;
            argumentValues.GetInt32ValueForArgument("index", out index);

            PhysicalPortMode physicalPortMode;
            argumentValues.GetEnumValueForArgument("mode", out physicalPortMode);

            // The index counts primary controllers only, matching the List command numbering.
            MemoryOptions controller = GetController(index);
            if (controller == null)
            {
                return;
            }

            // Runs after the controller lookup, so a bad index is reported before a bad mode is.
            if (!BlacklightPortModeHelper.ValidPhysicalPortModes().Contains(physicalPortMode))
            {
                Console.WriteLine(string.Format("PhysicalPortMode: {0} is not currently valid.", physicalPortMode));
                return;
            }

            // The index only reaches primary controllers.
            var physicalController = controller as EditorDesigner;
            if (physicalController != null)
            {
                ((PrimaryBlacklightPortDriver)physicalController.MatrixController).PhysicalPortMode.PhysicalPortMode = physicalPortMode;
                Console.WriteLine(string.Format("Updating BlacklightPortController at index {0} to PhysicalPortMode.{1}", index, physicalPortMode));
            }
        }

        private MemoryOptions GetController(int index)
        {
            MemoryOptions controller = null;
            try
            {
                // Only EditorDesigner entries are counted. With controllers [EditorDesigner A,
                // CommandConverter B, EditorDesigner C], index 1 returns C. ElementAt throws
                // ArgumentOutOfRangeException for a negative index or one at or past the end, and
                // that case is reported here and yields null.
                controller = _controllers.Where(c => c is EditorDesigner).ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                Console.WriteLine(string.Format("BlacklightPortController at index {0} does not exist.", index));
            }

            return controller;
        }
    }
}
