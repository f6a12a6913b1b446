/*
 * Exposes the inherited context-table condition logic to MEF as one shared server bootstrap
 * component, built from two container-supplied imports.
 */
using System.ComponentModel.Composition;
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared),
     Export(typeof (IServerBootstrapComponent))]
    internal sealed class PluginInfoConditionInfo : ContextTableConditionInfo, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF can call this private constructor; both imports go unchanged to the base class.
        /// </summary>
        [ImportingConstructor]
        private PluginInfoConditionInfo(
                GlobalMadiBufferCardsController activeManager,
            PRIRORA.ConsoleIO.ConsoleSampleRateStatus wrapperSet)
            : base(activeManager, wrapperSet)
        {
        }
    }
}
