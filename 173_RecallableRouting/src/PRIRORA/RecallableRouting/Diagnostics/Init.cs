namespace PRIRORA.RecallableRouting.Diagnostics
{
    using PRIRORA.CmdInterp;
    using PRIRORA.UtilsLib;
    using global::RecallableRouting;

    /// <summary>
    /// Entry point that registers the RecallableRouting command level with the command interpreter.
    /// </summary>
    public class Init
    {
        #region Fields

        /// <summary>
        ///   Command level for this Diagnostics interface.
        /// </summary>
        private static readonly CmdLevel CommandLevel = new CmdLevel(
            "RecallableRouting", "Commands relating to the RecallableRouting namespace.");

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers this command level and its commands with the command interpreter.
        /// </summary>
        public static void Build()
        {
            // The level is registered with the interpreter before its import and export commands
            // are added to it.
            Singleton<Interp>.Instance.AddCmd(CommandLevel);

            CommandLevel.AddCmd(new ConnectionSerializerConditionSet().OpenIcon());
            CommandLevel.AddCmd(new TextFileTableConditionSet().OpenIcon());
        }

        #endregion
    }
}
