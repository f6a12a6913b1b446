/*
 * Adds console commands that list and set blacklight port modes. Each class registers one command
 * on a parent CmdLevel in its constructor. The two ListModes levels print the valid
 * BlacklightPortMode or PhysicalPortMode values from BlacklightPortModeHelper. The two List levels
 * print the current mode of each primary controller, keyed by its position in the controller
 * sequence. The two Set levels take an index and a mode and write that mode to the primary
 * controller at that position. Each handler wraps the real work in a catch-all that prints the
 * exception message instead of letting it propagate.
 */
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Blacklight.GenericControl
{
    internal class BlacklightPortModeListModesCmdLevel
    {
        /// <summary>
        /// The handler is static and the class keeps no state; the instance exists only to perform
        /// the registration.
        /// </summary>
        public BlacklightPortModeListModesCmdLevel(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum BlacklightPortMode.", OnListModesCmd));
        }

        private static void OnListModesCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                // Any exception raised while listing is reported by its message alone; the stack
                // trace is not printed.
                ListModes(userArgumentValues);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error listing all entries of enum BlacklightPortMode: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The user arguments are accepted to fit the command signature but are never read.
        /// </summary>
        public static void ListModes(UserArgumentValues userArgumentValues)
        {
            DisplayModes();
        }

        public static void DisplayModes()
        {
            // The text is whatever DisplayValidConfiguredBlacklightPortModes returns, the same
            // string the Set command shows in its mode argument help.
            Console.WriteLine("BlacklightPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes());
        }
    }

    internal class BlacklightPortModeListCmdLevel
    {
        /// <summary>
        /// The reference is stored as given and enumerated afresh on each List call.
        /// </summary>
        private readonly IEnumerable<BlacklightPortController> blacklightPortControllers;

        public BlacklightPortModeListCmdLevel(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.blacklightPortControllers = blacklightPortControllers;

            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured BlacklightPortMode for all blacklight ports.", this.OnListCmd));
        }

        private void OnListCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                this.List(userArgumentValues);
            }
            catch (Exception ex)
            {
                Console.WriteLine(
                    "Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode: {0}",
                    ex.Message);
            }
        }

        public void List(UserArgumentValues userArgumentValues)
        {
            // The index is the position in the full collection, which is the same index that Set
            // uses.
            int index = 0;

            Dictionary<int, BlacklightPortMode> portModes =
                new Dictionary<int, BlacklightPortMode>();

            foreach (var blacklightPortController in this.blacklightPortControllers)
            {
                // Secondary controllers are skipped but still advance the index. For [primary,
                // secondary, primary], the keys are 0 and 2, matching the indices Set accepts.
                if (!(blacklightPortController is PrimaryBlacklightPortController))
                {
                    index++;
                    continue;
                }

                BlacklightPortMode tmp = ((PrimaryBlacklightPortDriver)blacklightPortController.BlacklightPortDriver).ConfiguredBlacklightPortMode.BlacklightPortMode;
                // Add can never meet a duplicate key, because index only grows.
                portModes.Add(index++, tmp);
            }

            this.DisplayModes(portModes);
        }

        /// <summary>
        /// Prints one line per entry, keys in the dictionary's enumeration order; with no primary
        /// controllers nothing is printed, not even a header.
        /// </summary>
        public void DisplayModes(Dictionary<int, BlacklightPortMode> portModes)
        {
            foreach (int portIndex in portModes.Keys)
            {
                BlacklightPortMode blacklightPortMode = portModes[portIndex];

                Console.WriteLine($"BlacklightPortController at index {portIndex} has Configured BlacklightPortMode: {blacklightPortMode}");
            }
        }
    }

    internal class PhysicalPortModeListModesCmdLevel
    {
        public PhysicalPortModeListModesCmdLevel(CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum PhysicalPortMode.", OnListModesCmd));
        }

        private static void OnListModesCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                ListModes(userArgumentValues);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error listing all entries of enum PhysicalPortModes: {0}", ex.Message);
            }
        }

        public static void ListModes(UserArgumentValues userArgumentValues)
        {
            DisplayModes();
        }

        public static void DisplayModes()
        {
            // Prints the helper's valid physical modes, the same string used in the physical Set
            // command's argument help.
            Console.WriteLine("Valid PhysicalPortMode enum entries: " + BlacklightPortModeHelper.DisplayValidPhysicalPortModes());
        }
    }

    internal class PhysicalPortModeListCmdLevel
    {
        /// <summary>
        /// Stored as given and walked again on each List call, with the same position numbering as
        /// the BlacklightPortMode list.
        /// </summary>
        private readonly IEnumerable<BlacklightPortController> blacklightPortControllers;

        public PhysicalPortModeListCmdLevel(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.blacklightPortControllers = blacklightPortControllers;

            parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured PhysicalPortMode for all blacklight ports.", this.OnListCmd));
        }

        private void OnListCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                this.List(userArgumentValues);
            }
            catch (Exception ex)
            {
                Console.WriteLine(
                    "Encountered an error listing configuration of blacklight drivers' configured PhysicalPortMode: {0}",
                    ex.Message);
            }
        }

        public void List(UserArgumentValues userArgumentValues)
        {
            // As with the mode list, this index is the position in the full collection, the
            // index Set expects.
            int index = 0;

            Dictionary<int, PhysicalPortMode> portModes =
                new Dictionary<int, PhysicalPortMode>();

            foreach (var blacklightPortController in this.blacklightPortControllers)
            {
                // Same skipping rule as the BlacklightPortMode list: non-primary entries use up an
                // index without producing a line.
                if (!(blacklightPortController is PrimaryBlacklightPortController))
                {
                    index++;
                    continue;
                }

                // The cast relies on a primary controller holding a primary driver, which the
                // PrimaryBlacklightPortController constructor requires.
                PhysicalPortMode tmp = ((PrimaryBlacklightPortDriver)blacklightPortController.BlacklightPortDriver).PhysicalPortMode.PhysicalPortMode;
                portModes.Add(index++, tmp);
            }

            this.DisplayModes(portModes);
        }

        public void DisplayModes(Dictionary<int, PhysicalPortMode> portModes)
        {
            foreach (int portIndex in portModes.Keys)
            {
                PhysicalPortMode blacklightPortMode = portModes[portIndex];

                Console.WriteLine($"BlacklightPortController at index {portIndex} has Configured PhysicalPortMode: {blacklightPortMode}");
            }
        }
    }

    internal class BlacklightPortModeSetCmdLevel
    {
        /// <summary>
        /// Set finds controllers by position in this sequence, so its indices match List output
        /// only when both levels are given the same sequence.
        /// </summary>
        private readonly IEnumerable<BlacklightPortController> blacklightPortControllers;

        public BlacklightPortModeSetCmdLevel(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.blacklightPortControllers = blacklightPortControllers;

            // The valid-mode string is read once, at construction, and baked into the argument
            // help, while Set checks validity again at run time.
            string values = BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes();

            Argument[] argumentsArray = new Argument[]
            {
                new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", "Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: " + values + "."),
            };
            parentCmdLevel.AddCmd(new Cmd("Set", "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.", this.OnSetCmd, argumentsArray));

        }

        private void OnSetCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                this.Set(userArgumentValues);
            }
            catch (Exception ex)
            {
                // Any exception thrown by Set, including one from reading the arguments, ends here
                // with only its message printed.
                Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Steps, in order: read index and mode, look up the controller, check the mode against the
        /// helper's valid configured modes, then write it only if the controller is primary. For
        /// example, index 5 with four controllers prints a does-not-exist message and stops before
        /// the mode is checked.
        /// </summary>
        public void Set(UserArgumentValues userArgumentValues)
        {
            int index;
            userArgumentValues.GetInt32ValueForArgument("index", out index);

            BlacklightPortMode mode;
            userArgumentValues.GetEnumValueForArgument("mode", out mode);

            BlacklightPortController tmp = this.GetBlacklightPortController(index);

            if (tmp == null)
            {
                return;
            }

            // Validity comes from the helper's list at call time, so a value that parses as an
            // enum member can still be refused here.
            if (!BlacklightPortModeHelper.ValidConfiguredBlacklightPortModes().Contains(mode))
            {
                // A BlacklightPortMode was specified that is not a valid configured BlacklightPortMode
                Console.WriteLine(string.Format("BlacklightPortMode: {0} is not currently valid.", mode));
                return;
            }

            // An index that lands on a secondary controller passes both checks but changes nothing
            // and prints nothing.
            PrimaryBlacklightPortController primaryBlacklightPortController = tmp as PrimaryBlacklightPortController;
            if (primaryBlacklightPortController != null)
            {
                ((PrimaryBlacklightPortDriver)primaryBlacklightPortController.BlacklightPortDriver).ConfiguredBlacklightPortMode.BlacklightPortMode = mode;
                // The confirmation comes after the assignment, so it is not printed if the setter
                // throws.
                Console.WriteLine(string.Format("Updating BlacklightPortController at index {0} to BlacklightPortMode.{1}", index, mode));
            }
        }

        /// <summary>
        /// Finds a controller by position with ElementAt, walking the sequence on each call. A
        /// negative index, or one at or past the count, raises ArgumentOutOfRangeException. That
        /// becomes a printed message and a null result, which Set treats as a reason to stop.
        /// </summary>
        private BlacklightPortController GetBlacklightPortController(int index)
        {
            BlacklightPortController blacklightPortController;

            try
            {
                blacklightPortController = this.blacklightPortControllers.ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                blacklightPortController = null;
                Console.WriteLine(string.Format("BlacklightPortController at index {0} does not exist.", index));
            }

            return blacklightPortController;
        }
    }

    internal class PhysicalPortModeSetCmdLevel
    {
        private readonly IEnumerable<BlacklightPortController> blacklightPortControllers;

        /// <summary>
        /// Mirrors BlacklightPortModeSetCmdLevel but checks against the helper's valid physical
        /// modes and writes the driver's PhysicalPortMode.
        /// </summary>
        public PhysicalPortModeSetCmdLevel(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
            this.blacklightPortControllers = blacklightPortControllers;

            string values = BlacklightPortModeHelper.DisplayValidPhysicalPortModes();

            Argument[] argumentsArray = new Argument[]
            {
                new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", "Configured PhysicalPortMode to set from one of the following valid PhysicalPortModes: " + values + "."),
            };
            parentCmdLevel.AddCmd(new Cmd("Set", "Set the Configured PhysicalPortMode for the BlacklightPortController at specified index.", this.OnSetCmd, argumentsArray));
        }

        private void OnSetCmd(UserArgumentValues userArgumentValues)
        {
            try
            {
                this.Set(userArgumentValues);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error setting Configured PhysicalPortMode: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Same order as the BlacklightPortMode Set: controller lookup first, then mode validity,
        /// then a write only for a primary controller. For example, an index that hits a secondary
        /// controller ends silently.
        /// </summary>
        public void Set(UserArgumentValues userArgumentValues)
        {
            int index;
            userArgumentValues.GetInt32ValueForArgument("index", out index);

            PhysicalPortMode mode;
            userArgumentValues.GetEnumValueForArgument<PhysicalPortMode>("mode", out mode);

            BlacklightPortController tmp = this.GetBlacklightPortController(index);

            if (tmp == null)
            {
                return;
            }

            if (!BlacklightPortModeHelper.ValidPhysicalPortModes().Contains(mode))
            {
                // A PhysicalPortMode was specified that is not a valid configured PhysicalPortMode
                Console.WriteLine(string.Format("PhysicalPortMode: {0} is not currently valid.", mode));
                return;
            }

            PrimaryBlacklightPortController primaryBlacklightPortController = tmp as PrimaryBlacklightPortController;
            if (primaryBlacklightPortController != null)
            {
                ((PrimaryBlacklightPortDriver)primaryBlacklightPortController.BlacklightPortDriver).PhysicalPortMode.PhysicalPortMode = mode;
                Console.WriteLine(string.Format("Updating BlacklightPortController at index {0} to PhysicalPortMode.{1}", index, mode));
            }
        }

        /// <summary>
        /// Same ElementAt lookup as in BlacklightPortModeSetCmdLevel, with the same message and
        /// null result for an index outside the sequence.
        /// </summary>
        private BlacklightPortController GetBlacklightPortController(int index)
        {
            BlacklightPortController blacklightPortController;

            try
            {
                blacklightPortController = this.blacklightPortControllers.ElementAt(index);
            }
            catch (ArgumentOutOfRangeException)
            {
                blacklightPortController = null;
                Console.WriteLine(string.Format("BlacklightPortController at index {0} does not exist.", index));
            }

            return blacklightPortController;
        }
    }
}
