/*
 * Registers one shared bootstrap component through MEF; it adds no behaviour of its own and only
 * passes two imported dependencies to its DialogListActivityService base.
 */
using System.ComponentModel.Composition;
using PRIRORA.ConsoleIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ViewOptionsActivityService : DialogListActivityService, IServerBootstrapComponent
    {
        /// <summary>
        /// MEF supplies both arguments; the private constructor means instances come only from
        /// composition.
        /// </summary>
        [ImportingConstructor]
        private ViewOptionsActivityService(GlobalMadiBufferCardsController categoryHeader,
                                           ConsoleSampleRateStatus containerInstance)
            : base(categoryHeader: categoryHeader,
                   containerInstance: containerInstance)
        {
        }
    }
}
