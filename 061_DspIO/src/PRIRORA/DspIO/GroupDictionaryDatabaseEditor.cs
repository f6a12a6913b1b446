using System.Linq;
using PRIRORA.SolraLor; using PRIRORA.SolraLor.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Collections;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Provides means for registering and querying associations between
    /// DSP I/O elements and Host IDs for purposes of routability.
    /// </summary>
    internal partial class GroupDictionaryDatabaseEditor : ClientEventArgsDatabaseEditor
    {
        #region Private

        // INVARIANTS
        private readonly DspSignalRouter transmitterInstance;
        /// <summary>
        /// Two separate editors share the same registry and router.
        /// </summary>
        private readonly ProductCollectionDatabaseEditor bufferInstance;
        private readonly ProductCollectionDatabaseEditor inputBufferInstance;

        #endregion

        #region Public Members

        /// <summary>
        /// C'Tor.
        /// </summary>
        /// 
        /// <param name="registry">DSP I/O registry.</param>
        /// <param name="router">DSP signal router; must not be <see langword="null"/>.</param>
        internal GroupDictionaryDatabaseEditor(DspIoRegistry registry, DspSignalRouter router) : base(registry)
        {
            // The constructor only asserts non-null; the router is used by both editors built
            // below.
            PriroraAssert.Assert(router != null, "dspRouter != null");

            transmitterInstance = router;
            bufferInstance = new ProductCollectionDatabaseEditor(DspIoRegistry, transmitterInstance);
            inputBufferInstance = new ProductCollectionDatabaseEditor(DspIoRegistry, transmitterInstance);
        }

        /// <summary>
        /// Handles commands from the console.
        /// </summary>
        public CmdBase DisconnectToolbox
        {
            // The command is rebuilt on each read; the switches are passed to CmdCallback as
            // flags.
            get
            {
                return new Cmd(
                    "ROUTE",
                    "Commands relating to the DspSignalRouter.",
                    CmdCallback,
                    new SwitchArgument('k', "skip", "Skips existing paths when building."),
                    new SwitchArgument('b', "build", "Builds new matrix routing states."),
                    new SwitchArgument('u', "unbuild", "Unbuilds matrix routing states."),
                    new SwitchArgument('c', "clear", "Clears all registered routes."),
                    new OptionalArgument("source", "Name of DSP source to restrict routing command."),
                    new OptionalArgument("dest", "Name of DSP destination to restrict routing command.")
                    );
            }
        }

        #endregion
    }
}
