/*
 * Creates one shared ROUTER command level and, when MEF constructs this part, adds it to the
 * interpreter singleton; other parts import the provider and hang sub-levels off CmdLevel.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class CmdLevelProvider
    {
        readonly CmdLevel cmdLevel = new CmdLevel("ROUTER", "Routing engine commands");

        [ImportingConstructor]
        private CmdLevelProvider()
        {
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        public CmdLevel CmdLevel
        {
            get
            {
                return cmdLevel;
            }
        }
    }
}
