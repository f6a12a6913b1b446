/*
 * Defines the on/off switch for theta pan mode in a pan section, starting false, with a
 * two-position switch assigner, family-dependent storage and master/slave grouping; value changes
 * reach the pan section through UpdateHardware.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using Options;

namespace AudioServer.Common
{
    internal class ThetaPanMode : BoolGenericFunction
    {
        private static readonly string[] outputOrder = new string[] { "θ", "θ Pan" };

        private readonly PanSection panSection;

        public ThetaPanMode(string name, AssignerRegularity regularity, int groupNumber, int subGroup, PanSection panSection )
            : base( BoolValueEventArgs.False, false )
        {
            this.panSection = panSection;

            var gaf = new SwitchGenericAssignerFunction( name, regularity, groupNumber, subGroup, outputOrder, this );

            GenericStorage gs;

            if ( Options.Options.IsControlRoomCoreFamily )
            {
                gs =  new MementoFileStorageGenericStorage( this, regularity, FileStorageCategory.MonitorSection );
            }
            else
            {
                // Outside the control room core family, the switch is stored in plain snapshot
                // storage linked to the pan section's automation section.
                gs = new SnapshotStorageGenericStorage( this, panSection.AutoSection );
            }

            var gg = new LinkToMasterSlaveGenericGrouping( this );
            SetFunctions(gaf, gs, gg );
        }

        /// <summary>
        /// Delegates to the owning pan section, which is kept in a field for this call only.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.panSection.UpdateThetaPanMode();
        }
    }
}
