using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer
{
    /// <summary>
    /// The assigner block to reclock the DSP.
    /// </summary>
    internal class PageCollection : AssignerFunction
    {
        /// <summary>
        /// Creates an instance of the PageCollection class.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="parentLockdown">If to add the commands to the registry.</param>
        public PageCollection(FunctionId name, CmdLevel parentLockdown)
            : base(name, DisplayAs.PushButton, LedValueEventArgs.Off,
                   InputValidity.ValueNeedsSetting, OutputValidity.ValueNeedsSetting,
                   DisplayUnits.Digital, LedColourType.Red, true)
        {
            // Add commands that can be executed, if we are to register them with the registry.
            if (parentLockdown != null)
            {
                const string cmdName = "Reclock";
                const string cmdHelp = "Resends main clock settings to the DSP.";
                // A null CmdLevel means no console command is registered. The push button still
                // reclocks through Input.
                parentLockdown.AddCmd(new Cmd(cmdName, cmdHelp, ReplaceRegistry));
            }
        }

        /// <summary>
        /// Perform our input processing.
        /// </summary>
        /// <param name="e">The input to this input processor.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Any input reclocks the DSP.
            ResolveServer();
        }

        /// <summary>
        /// Force a recalculation of the clock.
        /// </summary>
        private void ResolveServer()
        {
            // Resends the main clock settings to the DSP. Both the button and the command end up
            // here, so they behave the same.
            AudioUtilsLib.DspEngine.AddCommand.ClockControl.Reclock();
        }

        #region Commands

        /// <summary>
        /// Command handler which reclocks the DSP.
        /// </summary>
        /// <param name="userArgumentValues">The command arguments (not used).</param>
        private void ReplaceRegistry(UserArgumentValues userArgumentValues)
        {
            // The command takes no arguments, so any that are given are ignored.
            ResolveServer();
        }

        #endregion
    }
}
