/*
 * Defines the theta width control, a connection queue bound to PanParameter.ThetaWidth with
 * default 100 and bounds -300 to 300, stored and grouped like the other theta controls. It also
 * tracks whether the source includes rear channels, optionally shown on a read-only LED. A slave
 * that changes the flag pushes it up to each ThetaWidth master, which recomputes its own flag as
 * the OR of its slaves' flags and, if it is itself a slave, passes the change on upward.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using Options;

namespace AudioServer.Common
{
    internal class ThetaWidth : ConnectionQueue
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs( 100 );

        private static readonly string[] incrStringLookup = { "IncR", "ThetaSourceIncludesRear" };

        /// <summary>
        /// Null unless a colour name was given to the constructor; every use checks for null.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction sourceIncludesRearLed;

        private bool sourceIncludesRear;

        public ThetaWidth(string name, AssignerRegularity regularity, int groupNumber, int subGroup, PanSection panSection,
                          string colorEnabled = null )
            : base( panSection, PanParameter.ThetaWidth, defaultValue,
                    -300, 300,
                    double.NaN, double.NaN  )
        {
            var gaf = new KnobGenericAssignerFunction(
                           name,
                           regularity,
                           groupNumber,
                           subGroup,
                           DisplayAs.PanWidthKnob,
                           StandardLegends.ThetaPanWidthLegends,
                           this );

            GenericStorage gs;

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

            // The colorEnabled string names the LED function, which starts Off.
            if ( colorEnabled != null )
            {
                sourceIncludesRearLed = new ReadonlyLedAssignerFunction( colorEnabled, regularity, groupNumber, subGroup,
                                                                         LedValueEventArgs.Off, incrStringLookup,
                                                                         LedColourType.Default );
            }
        }

        public bool SourceIncludesRear
        {
            get { return sourceIncludesRear; }
            private set { sourceIncludesRear = value; }
        }

        public void SetSourceIncludesRear( bool includesRear )
        {
            // Stored before the LED and masters are updated, since UpdateFromSlaves on a master
            // reads each slave's SourceIncludesRear.
            SourceIncludesRear = includesRear;

            if ( sourceIncludesRearLed != null )
            {
                sourceIncludesRearLed.SendToDisplays( includesRear ? LedValueEventArgs.On : LedValueEventArgs.Off );
            }

            // Only slaves report upward; a master or unlinked function stops the propagation here.
            if ( AssignerRegularityHelper.IsSlaveRegularity( GenericAssignerFunction.Regularity ) )
            {
                UpdateMasters();
            }
        }

        private void UpdateFromSlaves()
        {
            // Stays false when there is no master/slave grouping or no ThetaWidth slaves, so Any
            // over an empty set clears the master's flag.
            bool includesRear = false;

            var grouping = GenericGrouping as MasterSlaveGenericGrouping;
            if ( grouping != null )
            {
                // For example, slaves reporting false and true give true; all false give false.
                includesRear = grouping.GetSlaveFunctions().OfType<ThetaWidth>().Any( slave => slave.SourceIncludesRear );
            }

            SetSourceIncludesRear( includesRear );
        }

        public void UpdateMasters()
        {
            var grouping = GenericGrouping as MasterSlaveGenericGrouping;
            if ( grouping != null )
            {
                // Masters that are not ThetaWidth are skipped.
                foreach ( GenericFunction master in grouping.GetMasterFunctions() )
                {
                    var thetaWidth = master as ThetaWidth;
                    if ( thetaWidth != null )
                    {
                        thetaWidth.UpdateFromSlaves();
                    }
                }
            }
        }
    }
}
