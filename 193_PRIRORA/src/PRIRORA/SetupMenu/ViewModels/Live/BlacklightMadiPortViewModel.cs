/*
 * Extends a bulk IO port view model with five secondary-path children: a lock LED, two sample-rate
 * labels, a redundancy selector and a redundancy status LED. The constructors create and register
 * them, and the three-argument constructor also stores a redundancy rank. Load binds each child to
 * a named assigner after the base port has loaded, and Dispose drops the references before handing
 * off to the base.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public sealed class BlacklightMadiPortViewModel : DeviceBulkIOPortViewModel
    {
        /// <summary>
        /// Chains to the two-argument constructor, so the secondary children already exist when the
        /// rank is stored.
        /// </summary>
        internal BlacklightMadiPortViewModel(MadiOnBlacklightViewModel hostCard, short portNumber, RedundancyRank rank) : this(hostCard, portNumber)
        {
            m_dspCoreRedundancyRank = rank;
        }

        internal BlacklightMadiPortViewModel(MadiOnBlacklightViewModel hostCard, short portNumber) : base(hostCard, portNumber)
        {
            AddChildren(SecondaryLock = new LedAssignerControlViewModel(), SecondarySampleRate = new LabelDisplayViewModel(), SecondaryPeripheralSampleRate = new LabelDisplayViewModel(),
                        SecondaryRedundancy = new RedundancyAssignerControlViewModel(), SecondaryRedundancyStatus = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// The cast throws InvalidCastException if HostCard holds anything other than a
        /// MadiOnBlacklightViewModel.
        /// </summary>
        public BlacklightPortViewModel HostBlacklightPort => ((MadiOnBlacklightViewModel) HostCard).HostBlacklightPort;

        public LedAssignerControlViewModel SecondaryLock { get; private set; }
        public LabelDisplayViewModel SecondarySampleRate { get; private set; }
        public LabelDisplayViewModel SecondaryPeripheralSampleRate { get; private set; }
        public LedSwitchAssignerControlViewModel SecondaryRedundancyStatus { get; private set; }
        public RedundancyAssignerControlViewModel SecondaryRedundancy { get; private set; }

        public override void Load()
        {
            base.Load();

            using (var assignerScope = BuildAssignerScope(""))
            {
                // The assigner names do not all follow the property names: SecondaryRedundancy
                // binds to SecondaryActiveRedundantPort and SecondaryRedundancyStatus binds to
                // SecondaryRedundancyEnabledState. The using block disposes the scope once binding
                // is done.
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {SecondaryLock, "SecondaryLock"},
                    {SecondarySampleRate, "SecondarySampleRate"},
                    {SecondaryPeripheralSampleRate, "SecondaryPeripheralSampleRate"},
                    {SecondaryRedundancy, "SecondaryActiveRedundantPort"},
                    {SecondaryRedundancyStatus, "SecondaryRedundancyEnabledState"}
                });
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if clearing the references throws;
            // when disposing is false, only the base runs.
            try
            {
                if (disposing)
                {
                    SecondaryLock = null;
                    SecondarySampleRate = null;
                    SecondaryPeripheralSampleRate = null;
                    SecondaryRedundancy = null;
                    SecondaryRedundancyStatus = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
