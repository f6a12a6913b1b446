/*
 * A gain knob setting that takes three fixed numeric limits from its base constructor call and is
 * wired to a knob assigner, offset snapshot storage and offset-relative master/slave grouping. All
 * instances share one group lockout, which the static constructor configures once before first
 * use. A hardware update is handed to the owning DirectoryContext for the target regularity
 * through CheckView.
 */
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class FormHelper : RealGenericFunction
    {
        private readonly DirectoryContext owner;
        private readonly AssignerRegularity targetRegularity;
        /// <summary>
        /// The one lockout object passed to every instance's grouping, so any later change to it
        /// affects all of them.
        /// </summary>
        private static readonly MasterLevelGroupLockout groupLockout;

        static FormHelper()
        {
            groupLockout = new MasterLevelGroupLockout();
            // The master lockout level is fixed at -50.
            groupLockout.SetMasterLockoutLevel(-50d);

            // When the group lockout option is present, the lockout is handed to the centre
            // section and is not activated here. Without the option, it is made active at once.
            if(Options.Options.HasGroupLockoutOption)
            {
                TempestCentreSection.EarlyAccess.DeployCommand.ExtractNetwork(groupLockout);
            }
            else
            {
                groupLockout.SetMasterLockoutActive(true);
            }
        }

        public FormHelper(string name, AssignerRegularity regularity, int regular,
            int index, AssignerRegularity target,
            RealValueEventArgs defaultValue, DirectoryContext block, AutoSection autoSection)
            : base(defaultValue, -10000d, 10d, -85d)
        {
            targetRegularity = target;
            owner = block;

            SetFunctions
            (
                new KnobGenericAssignerFunction(name, regularity, regular,
                    index, DisplayAs.DisplayAsGain, StandardLegends.GainsLegends, this, false),
                new OffsetRealSnapshotStorageGenericStorage(this, autoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, groupLockout)
            );
        }

        protected override void UpdateHardware()
        {
            owner.CheckView(targetRegularity);
        }
    }
}
