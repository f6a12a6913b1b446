/*
 * Bootstrap component, exported to MEF, that re-registers routing slots whenever the sample rate
 * changes. The constructor subscribes to the environment's SampleRateChanged event. Outside the
 * broadcast family, each notification selects the primary port drivers of redundancy rank 0 and
 * hands them to the shared MenuItemHelper for registration.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using JetBrains.Annotations;

#endregion //Using Directives

namespace Blacklight
{
    [Export(typeof(IServerBootstrapComponent))]
    internal class ConditionDictionary : ServerBootstrapComponent
    {
        private readonly MenuItemHelper _cancelMapAndparentLock;
        private readonly BlacklightPortDriversManager _parentLineAndparentLock;

        [ImportingConstructor]
        public ConditionDictionary(
            [NotNull] MenuItemHelper cancelMapAndparentLock, [NotNull] BlacklightPortDriversManager parentLock,
            [NotNull] IBlacklightEnvironment optionsCache)
        {
            _cancelMapAndparentLock = cancelMapAndparentLock;
            _parentLineAndparentLock = parentLock;

            // Within this class, slots are registered only from this handler and never at
            // construction.
            optionsCache.SampleRateStatus.SampleRateChanged += DisconnectTemplate;
        }

        private void DisableComponent()
        {
            // The query is lazy, so it reads the manager's drivers at the moment ChangeMemory
            // enumerates it rather than here.
            var filteredBlacklightPortDrivers = _parentLineAndparentLock.AllBlacklightPortDrivers
                .OfType<PrimaryBlacklightPortDriver>()
                .Where(primaryBlacklightPortDriver => primaryBlacklightPortDriver.DspCoreRedundancyRank == 0);
             
            _cancelMapAndparentLock.ChangeMemory(filteredBlacklightPortDrivers);
        }

        private void DisconnectTemplate(object _, SampleRateEventArgs __)
        {
            if (Options.Options.IsBroadcastFamily) return;
            DisableComponent();
        }
    }
}
