/*
 * Defines the theta spread control of a pan section: a connection queue bound to
 * PanParameter.ThetaSpread with default 0 and bounds 0 to 360. It builds a PanSpreadKnob assigner
 * with the theta spread legends, a storage chosen by product family, and master/slave link
 * grouping, and registers them together through SetFunctions.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using Options;

namespace AudioServer.Common
{
    internal class ThetaSpread : ConnectionQueue
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs( 0 );

        public ThetaSpread(string name, AssignerRegularity regularity, int groupNumber, int subGroup, PanSection panSection )
            : base( panSection, PanParameter.ThetaSpread, defaultValue,
                    0, 360,
                    double.NaN, double.NaN  )
        {
            // Uses only the short knob constructor, so scale, units and link behaviour are left to
            // that constructor's defaults, unlike the theta angle knob.
            var gaf = new KnobGenericAssignerFunction(
                           name,
                           regularity,
                           groupNumber,
                           subGroup,
                           DisplayAs.PanSpreadKnob,
                           StandardLegends.ThetaPanSpreadLegends,
                           this );
            
            GenericStorage gs;
            
            if ( Options.Options.IsControlRoomCoreFamily )
            {
                gs = new MementoFileStorageGenericStorage( this, regularity, FileStorageCategory.MonitorSection );
            }
            else
            {
                gs = new OffsetRealSnapshotStorageGenericStorage( this, panSection.AutoSection );
            }
            
            var gg = new LinkToMasterSlaveGenericGrouping( this );
            SetFunctions(gaf, gs, gg );
        }
    }
}
