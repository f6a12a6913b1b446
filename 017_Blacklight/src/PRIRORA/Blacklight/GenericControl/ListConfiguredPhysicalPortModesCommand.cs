/*
 * Registers a console command that prints the configured physical port mode of each primary
 * Blacklight port controller. A catch-all in the handler turns any exception into a console
 * message. ListModes walks only the primary controllers, numbers them from 0 in the order the
 * collection yields them and maps each number to its driver's PhysicalPortMode value; DisplayModes
 * then prints one line per entry. Those numbers are what the matching set command expects as its
 * index argument.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using NetworkTypes.IODevice;
    using UtilsLib;

    /// <summary>
    ///     Command for listing the configured PhysicalPortMode of all
    ///     primary blacklight ports.
    /// </summary>
    internal class ListConfiguredPhysicalPortModesCommand
    {
        #region private fields

        /// <summary>
        ///     Collection of blacklight ports
        /// </summary>
        private readonly IEnumerable<BlacklightPortController> m_BlacklightPortControllers;

        #endregion private fields

        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="ListConfiguredPhysicalPortModesCommand"/>
        ///     class.
        /// </summary>
        /// <param name="parentCmdLevel">
        ///     reference to cmd level
        /// </param>
        /// <param name="blacklightPortControllers">
        ///     collection of configured blacklight ports
        /// </param>
        public ListConfiguredPhysicalPortModesCommand(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> blacklightPortControllers)
        {
            // The controller collection is not checked here; if null, Where throws when the
            // command runs and the handler prints the message.
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            // Enumerated again on every run, so each listing reads the drivers' current modes.
            m_BlacklightPortControllers = blacklightPortControllers;

            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiSt",
                    "List the Configured PhysicalPortMode for all blacklight ports.",
                    ListBlacklightPortModes
                    /*no args*/));
        }

        #endregion construction

        #region cmd handlers

        /// <summary>
        /// Keeps a failure while reading a driver from escaping into the command interpreter.
        /// </summary>
        private void ListBlacklightPortModes(UserArgumentValues userArgumentValues)
        {
            try
            {
                ListModes(userArgumentValues);
            }
            catch (Exception e)
            {
                Console.WriteLine(
                    "Encountered an error listing configuration of blacklight "
                    + "drivers' configured PhysicalPortMode: {0}",
                    e.Message);
            }
        }

        /// <summary>
        /// Indices count only primary controllers, as the Set command does.
        /// </summary>
        public void ListModes(
            UserArgumentValues userArgumentValues)
        {
            // Advances only for primaries; a secondary placed first in the collection does not
            // shift the first primary off index 0.
            var blacklightPortIndex = 0;
            var dictionary = new Dictionary<int, PhysicalPortMode>();

            foreach (var blacklightPortController in
                m_BlacklightPortControllers.Where(o => o as PrimaryBlacklightPortController!=null))
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                var mode =
                    ((PrimaryBlacklightPortDriver)blacklightPortController.BlacklightPortDriver)
                        .PhysicalPortMode
                        .PhysicalPortMode;

                // The counter rises on each add, so keys are unique and Add cannot throw for a
                // duplicate.
                dictionary.Add(blacklightPortIndex++, mode);
            }

            DisplayModes(dictionary);
        }

        public void DisplayModes(Dictionary<int, PhysicalPortMode> dictionary)
        {
            // An empty dictionary, when no primary controllers exist, prints nothing.
            foreach (var blacklightPortIndex in dictionary.Keys)
            {
                var blacklightPortMode = dictionary[blacklightPortIndex];
                Console.WriteLine(
                    string.Format(
                        "BlacklightPortController at index {0} has Configured PhysicalPortMode: {1}",
                        blacklightPortIndex,
                        blacklightPortMode));
            }
        }

        #endregion cmd handlers
    }
}
