/*
 * Port view model for a MADI card hosted on a Blacklight port, adding five secondary status and
 * assigner controls to the base bulk IO port. The constructor creates the controls and registers
 * them as children. Load runs the base load, then binds each control by name inside a disposable
 * assigner scope. Dispose drops the references before the base disposes. The names passed in Load
 * match the KnowsAssignerControl attribute strings, which for two controls differ from the
 * property names.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.ViewModelAttributes;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.IO
{
    [EnumValue(typeof(MadiHardwareIOID), new[] { (short)0, (short)66, (short)132, (short)198 }, "IO Port {lvalue}")]
    public sealed class BlacklightMadiPortViewModel : DeviceBulkIOPortViewModel
    {
        // The host parameter can only be a MadiOnBlacklightViewModel, and HostBlacklightPort
        // relies on that when it casts HostCard.
        internal BlacklightMadiPortViewModel(MadiOnBlacklightViewModel hostCard, short firstAddress)
            : base(hostCard, firstAddress)
        {
            AddChildren(
                SecondaryLock = new LedAssignerControlViewModel(),
                SecondarySampleRate = new LabelDisplayViewModel(),
                SecondaryPeripheralSampleRate = new LabelDisplayViewModel(),
                SecondaryRedundancy = new RedundancyAssignerControlViewModel(),
                SecondaryRedundancyStatus = new LedSwitchAssignerControlViewModel());
        }

        public BlacklightPortViewModel HostBlacklightPort
        {
            // The cast throws InvalidCastException if HostCard is anything other than a
            // MadiOnBlacklightViewModel.
            get { return ((MadiOnBlacklightViewModel)HostCard).HostBlacklightPort; }
        }

        [KnowsAssignerControl("SecondaryLock")]
        public LedAssignerControlViewModel SecondaryLock { get; private set; }
        [KnowsAssignerControl("SecondarySampleRate")]
        public LabelDisplayViewModel SecondarySampleRate { get; private set; }
        [KnowsAssignerControl("SecondaryPeripheralSampleRate")]
        public LabelDisplayViewModel SecondaryPeripheralSampleRate { get; private set; }
        [KnowsAssignerControl("SecondaryRedundancyEnabledState")]
        public LedSwitchAssignerControlViewModel SecondaryRedundancyStatus { get; private set; }
        [KnowsAssignerControl("SecondaryActiveRedundantPort")]
        public RedundancyAssignerControlViewModel SecondaryRedundancy { get; private set; }

        public override void Load()
        {
            // Base controls are loaded before the secondary controls are bound.
            base.Load();

            // The scope is disposed as soon as the five controls are built. SecondaryRedundancy is
            // keyed as "SecondaryActiveRedundantPort" and SecondaryRedundancyStatus as
            // "SecondaryRedundancyEnabledState", matching their attributes rather than their
            // property names, so keep both in step when renaming.
            using (var assigner = BuildAssignerScope(""))
                assigner.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { SecondaryLock, "SecondaryLock" },
                    { SecondarySampleRate, "SecondarySampleRate" },
                    { SecondaryPeripheralSampleRate, "SecondaryPeripheralSampleRate" },
                    { SecondaryRedundancy, "SecondaryActiveRedundantPort" },
                    { SecondaryRedundancyStatus, "SecondaryRedundancyEnabledState" }
                });
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if clearing the references throws.
            // References are cleared only when disposing is true, not on the finalizer path.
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
