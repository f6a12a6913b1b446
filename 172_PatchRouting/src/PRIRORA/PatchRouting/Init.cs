using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.PatchRouting
{
    namespace Diagnostics
    {
        /// <summary>
        /// This initializes the PatchRouting Diagnostics area which contains the Cmd module
        /// (bypasses the GUI).
        /// </summary>
        public class Init
        {
            #region Constructor

            public Init()
            { }

            #endregion Constructor

            #region -- Fields/forms -- //

            /// <summary>
            /// Static, so every call to Build adds commands to the same level object.
            /// </summary>
            private static readonly CmdLevel s_cmdLevel = new CmdLevel("PatchRouting",
                "Commands relating to the PatchRouting namespace.");

            #endregion - Fields/forms -- //

            /// <summary>
            /// Builds the CmdInterp level for PatchRouting Diagnostics Cmd.
            /// </summary>
            public static void Build()
            {
                // The level is registered with the interpreter before its commands are added to
                // it.
                Singleton<Interp>.Instance.AddCmd(s_cmdLevel);
                // Each converter instance is created only to build its command; the command keeps
                // the delegate that refers back to it.
                s_cmdLevel.AddCmd(new global::PatchRouting.ConditionTableDriveConverter().SortVector());
                s_cmdLevel.AddCmd(new global::PatchRouting.RegistryTreeDriveConverter().SortVector());
            }
        }
    }
}
