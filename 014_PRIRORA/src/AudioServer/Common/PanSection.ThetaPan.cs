/*
 * Defines the theta pan angle control, a connection queue bound to PanParameter.ThetaAngle with
 * default 0 and bounds -180 to 180. Its constructor builds a DzhmsKnob assigner with angle units,
 * a storage chosen by product family, and master/slave link grouping, then registers all three
 * through SetFunctions.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;

namespace AudioServer.Common
{
    internal class ThetaPan : ConnectionQueue
    {
        /// <summary>
        /// Static, so all ThetaPan instances share one default object holding 0.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs( 0 );

        public ThetaPan(string name, AssignerRegularity regularity, int groupNumber, int subGroup, PanSection panSection )
            : base( panSection, PanParameter.ThetaAngle, defaultValue,
                    -180, 180, double.NaN, double.NaN  )
        {
            var gaf = new KnobGenericAssignerFunction(
                           name,
                           regularity,
                           groupNumber,
                           subGroup,
                           DisplayAs.DzhmsKnob,
                           StandardLegends.ThetaPanAngleLegends,
                           this,
                           false,
                           ScaleType.Linear, double.NaN, double.NaN, 1d,
                           DisplayUnits.Angle,
                           KnobGenericAssignerFunction.LinkBehaviour.DisableBothValues,
                           true );

            GenericStorage gs;

            // Control room core builds keep the value in memento file storage under the monitor
            // section category; other builds keep it in offset real snapshot storage tied to the
            // pan section's automation section.
            if ( Options.Options.IsControlRoomCoreFamily )
            {
                gs =  new MementoFileStorageGenericStorage( this, regularity, FileStorageCategory.MonitorSection );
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
