using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    /// Commands allowing the user to adjust the
    /// Blacklight Port Mode of a Blacklight Port.
    /// </summary>
    internal class FunctionConverter
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parentCmdLevel">
        /// The parent cmd level.
        /// This should be the Blacklight cmd level itself.
        /// Must not be null.
        /// </param>
        /// <param name="blacklightPortControllers">
        /// The Blacklight Port Controllers that Commands
        /// can act on.
        /// Must not be null.
        /// </param>
        public FunctionConverter(CmdLevel parentCmdLevel, IEnumerable<TemplateToken> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            this.blacklightPortControllers = blacklightPortControllers;

            // The list of valid modes is read once, when the command is built, and shown in its
            // help text.
            string listOfValidModes = BlacklightPortModeHelper.DisplayValidConfiguredBlacklightPortModes();
            Argument[] blacklightPortModeArgs =
            {
                new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", "Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: " + listOfValidModes + ".")
            };

            parentCmdLevel.AddCmd(new Cmd("Set", "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.",
                OnSetCmd, blacklightPortModeArgs));
        }

        #endregion // Constructor

        #region Console Command Events

        /// <summary>
        /// Execution of the set command.
        /// </summary>
        /// <param name="args">
        /// The command-line input parameters.
        /// </param>
        private void OnSetCmd(UserArgumentValues args)
        {
            try
            {
                RebuildServer(args);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Encountered an error setting Configured BlacklightPortMode: {0}",
                    exception.Message);
            }
        }

        #endregion

        /// <summary>
        /// Execution of BlacklightPortModeControl.Set.
        /// </summary>
        /// <param name="args">
        /// The command-line input parameters.
        /// </param>
        public void RebuildServer(UserArgumentValues args)
        {
            int index;
            // The index is a position among the primary controllers, as the list command numbers
            // them.
            args.GetInt32ValueForArgument("index", out index);

            BlacklightPortMode mode;
            args.GetEnumValueForArgument("mode", out mode);

            // A null controller means the index was out of range; the message has already been
            // printed.
            TemplateToken controller = GetController(index);
            if (controller == null)
            {
                return;
            }

            // Modes that parse as enum values but are not currently valid are refused.
            if (!BlacklightPortModeHelper.ValidConfiguredBlacklightPortModes().Contains(mode))
            {
                Console.WriteLine(String.Format("BlacklightPortMode: {0} is not currently valid.", mode));
                return;
            }

            DirectoryProvider directoryProvider =
                controller as DirectoryProvider;

            // The index only reaches primary controllers.
            if (directoryProvider != null)
            {
                ((PrimaryBlacklightPortDriver)directoryProvider.SelectQueueAndPublishLine).ConfiguredBlacklightPortMode.BlacklightPortMode = mode;
                Console.WriteLine(String.Format("Updating BlacklightPortController at index {0} to BlacklightPortMode.{1}", index, mode));
            }
        }

        /// <summary>
        /// Check the collection index for a valid BlacklightPortController.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The BlacklightPortController or null on invalid index.
        /// </returns>
        private TemplateToken GetController(int index)
        {
            TemplateToken controller;

            try
            {
                // ElementAt throws ArgumentOutOfRangeException for a negative index or one past
                // the end; this is turned into a null result.
                controller = blacklightPortControllers.Where(c => c is DirectoryProvider).ElementAt(index);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                controller = null;
                Console.WriteLine(string.Format("BlacklightPortController at index {0} does not exist.", index));
            }

            return controller;
        }

        #region Private Fields

        private readonly IEnumerable<TemplateToken> blacklightPortControllers; //BlacklightPort Controllers in the system.

        #endregion
    }
}
