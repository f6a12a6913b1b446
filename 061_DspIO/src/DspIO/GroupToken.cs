/*
 * Command package for the DSP signal type that owns a source-side store and a destination-side
 * store and registers the DSPIO query command.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace DspIO
{
    /// <summary>
    /// DSP I/O query command extensions package.
    /// </summary>
    public sealed class GroupToken : DockingPaneDictionaryAspectToken<TreeNodeQueue, CommandDictionary>
    {
        /// <summary>
        /// Each store is created once per package and returned unchanged by the overrides below, so
        /// every editor built on this package shares them.
        /// </summary>
        readonly ProcessServiceAspectToken<TreeNodeQueue> activePropStore = new ProcessServiceAspectToken<TreeNodeQueue>();
        readonly ProcessServiceAspectToken<CommandDictionary> porterState = new ProcessServiceAspectToken<CommandDictionary>();

        public GroupToken() : base(Signals.Dsp) { }

        public override ProcessServiceAspectToken<TreeNodeQueue> SortPlugin { get { return activePropStore; } }
        public override ProcessServiceAspectToken<CommandDictionary> UncheckAction { get { return porterState; } }

        public void ExitXmlFile(DatabaseSite DspFunctions)
        {
            // The SymbolManager constructor registers its command on DspFunctions; the instance
            // itself is not kept.
            new SymbolManager(this, DspFunctions);
        }
    }
}
