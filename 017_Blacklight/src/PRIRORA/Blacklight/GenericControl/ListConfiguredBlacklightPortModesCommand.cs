/*
 * Registers a console command that prints the configured Blacklight port mode of every primary
 * Blacklight port controller. The handler guards ListModes with a catch-all that prints the
 * exception message. ListModes numbers the primary controllers from 0 in enumeration order and
 * collects each driver's mode into a dictionary, and DisplayModes prints one line per entry.
 * Secondary controllers get no number, which keeps the printed indices usable as the index
 * argument of the set command.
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
    ///     Command for listing the configured BlacklightPortMode of all
    ///     primary blacklight ports.
    /// </summary>
    internal class ListConfiguredBlacklightPortModesCommand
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
        ///     <see cref="ListConfiguredBlacklightPortModesCommand"/>
        ///     class.
        /// </summary>
        /// <param name="parentCmdLevel">
        ///     reference to cmd level
        /// </param>
        /// <param name="blacklightPortControllers">
        ///     collection of configured blacklight ports
        /// </param>
        public ListConfiguredBlacklightPortModesCommand(CmdLevel parentCmdLevel, IEnumerable<BlacklightPortController> blacklightPortControllers)
        {
            // Only the command level is checked; a null controller collection shows up later, when
            // Where throws inside the handler and its catch prints the message.
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            // Kept by reference and enumerated afresh on each run, not copied.
            m_BlacklightPortControllers = blacklightPortControllers;

            parentCmdLevel.AddCmd(
                new Cmd(
                    "LiSt",
                    "List the Configured BlacklightPortMode for all blacklight ports.",
                    ListBlacklightPortModes
                    /*no args*/));
        }

        #endregion construction

        #region cmd handlers

        /// <summary>
        /// Any exception from reading the drivers is reported on the console instead of leaving the
        /// command handler.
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
                    + "drivers' configured BlacklightPortMode: {0}",
                    e.Message);
            }
        }

        /// <summary>
        /// Indices here count only primary controllers, as the Set command does.
        /// </summary>
        public void ListModes(
            UserArgumentValues userArgumentValues)
        {
            // Counts primaries only: for controllers ordered secondary, primary, primary, the two
            // primaries get indices 0 and 1.
            var blacklightPortIndex = 0;
            var dictionary = new Dictionary<int, BlacklightPortMode>();

            foreach (var blacklightPortController in
                m_BlacklightPortControllers.Where(o => o as PrimaryBlacklightPortController!=null))
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                var mode =
                    ((PrimaryBlacklightPortDriver)blacklightPortController.BlacklightPortDriver)
                        .ConfiguredBlacklightPortMode
                        .BlacklightPortMode;

                // Keys come from a counter that rises on every add, so Add never meets a duplicate
                // key.
                dictionary.Add(blacklightPortIndex++, mode);
            }

            DisplayModes(dictionary);
        }

        public void DisplayModes(Dictionary<int, BlacklightPortMode> dictionary)
        {
            // With no primary controllers the dictionary is empty and nothing is printed.
            foreach (var blacklightPortIndex in dictionary.Keys)
            {
                var blacklightPortMode = dictionary[blacklightPortIndex];
                Console.WriteLine(
                    string.Format(
                        "BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}",
                        blacklightPortIndex,
                        blacklightPortMode));
            }
        }

        #endregion cmd handlers
    }
}
