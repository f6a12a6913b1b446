using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Blacklight.GenericControl
{
    internal class OutlineSettings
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
        public OutlineSettings(CmdLevel parentCmdLevel, IEnumerable<TemplateToken> blacklightPortControllers)
        {
            PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");

            this.blacklightPortControllers = blacklightPortControllers;
            // The valid modes are captured once, at construction, for the help text.
            string listOfValidModes = BlacklightPortModeHelper.DisplayValidPhysicalPortModes();
            Argument[] blacklightPortModeArgs =
            {
                new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
                new MandatoryArgument("mode", "Configured PhysicalPortMode to set from one of the following valid PhysicalPortModes: " +
                                                                                                                listOfValidModes + ".")
            };

            parentCmdLevel.AddCmd(new Cmd("Set", "Set the Configured PhysicalPortMode for the BlacklightPortController at specified index.",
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
                Console.WriteLine("Encountered an error setting Configured PhysicalPortMode: {0}", exception.Message);
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Execution of PhysicalPortModeControl.Set.
        /// </summary>
        /// <param name="args">
        /// The command-line input parameters.
        /// </param>
        public void RebuildServer(UserArgumentValues args)
        {
            int index;
            // The index counts primary controllers only, as the list command does.
            args.GetInt32ValueForArgument("index", out index);

            PhysicalPortMode mode;
            args.GetEnumValueForArgument("mode", out mode);

            TemplateToken controller = GetController(index);
            if (controller == null)
            {
                return;
            }

            // Physical modes outside the valid set are refused with a message.
            if (!BlacklightPortModeHelper.ValidPhysicalPortModes().Contains(mode))
            {
                Console.WriteLine(String.Format("PhysicalPortMode: {0} is not currently valid.", mode));
                return;
            }

            DirectoryProvider directoryProvider =
                controller as DirectoryProvider;

            // The index only reaches primary controllers.
            if (directoryProvider != null)
            {
                ((PrimaryBlacklightPortDriver)directoryProvider.SelectQueueAndPublishLine).PhysicalPortMode.PhysicalPortMode = mode;
                Console.WriteLine(String.Format("Updating BlacklightPortController at index {0} to PhysicalPortMode.{1}", index, mode));
            }
        }

        #endregion

        #region Private Utility Methods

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
                // An out-of-range index, including a negative one, gives null after a message.
                controller = blacklightPortControllers.Where(c => c is DirectoryProvider).ElementAt(index);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                controller = null;
                Console.WriteLine(string.Format("BlacklightPortController at index {0} does not exist.", index));
            }

            return controller;
        }

        #endregion // Private Utility Methods

        #region Private Fields

        private readonly IEnumerable<TemplateToken> blacklightPortControllers; //BlacklightPort Controllers in the system.

        #endregion
    }
}
