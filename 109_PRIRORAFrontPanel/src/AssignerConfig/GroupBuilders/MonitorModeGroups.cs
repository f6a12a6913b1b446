/*
 * Builds the per-console monitor mode groups for each path regularity that is a bus routing
 * destination. GetMonitorModeRegularities gives the same filtered list to both the control builder
 * and the function builder. So each such regularity gets one control group and one function group,
 * and both group names begin with "MonitorMode." followed by the regularity.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    // MonitorMode
    internal class MonitorModeGroups : GroupBuilder
    {
        public MonitorModeGroups()
        {
        }

        protected override void BuildControlGroups( )
        {
            BuildMonitorModeControlGroups( );
        }

        protected override void BuildFunctionGroups( )
        {
            BuildMonitorModeFunctionGroups( );
        }

        // helpers
        private IEnumerable< AssignerRegularity > GetMonitorModeRegularities( )
        {
            // Filtering in one place keeps both builders on the same set; a regularity that fails
            // IsBusRoutingDest gets neither group.
            return PathRegularityConfig.AllPathRegularities.Where( curRegularity => PathRegularityConfig.IsBusRoutingDest( curRegularity ) );
        }

        // Monitor Mode toggle groups ( xxx = Master, Aux, Stem )
        private void BuildMonitorModeControlGroups( )
        {
            foreach ( AssignerRegularity regularity in GetMonitorModeRegularities( ) )
            {
                // The regularity is joined in through its string form, so one that prints as Aux
                // gives the group MonitorMode.AuxControls with the controls
                // MonitorMode.SelectAuxRegularity and MonitorMode.SelectAuxRegular.
                ControlGroup controlGroup = new ControlGroup( "MonitorMode." + regularity + "Controls", AssignerRegularity.PerConsole, 0, 0 );
                controlGroup.AddControl( "MonitorMode.Select" + regularity + "Regularity" );
                controlGroup.AddControl( "MonitorMode.Select" + regularity + "Regular" );
            }
        }

        private void BuildMonitorModeFunctionGroups( )
        {
            foreach ( AssignerRegularity regularity in GetMonitorModeRegularities( ) )
            {
                string parameter;

                // Aux is tested before Stem and Master, so a regularity that passes more than one
                // check takes the first name. One that passes none still gets a group, with
                // functions named SelectMonitorModeGroups.ERROR and
                // SelectedMonitorModeGroups.ERROR.
                if ( PathRegularityConfig.IsAux( regularity ) )
                {
                    parameter = "Aux";
                }
                else if ( PathRegularityConfig.IsStem( regularity ) )
                {
                    parameter = "Stem";
                }
                else if ( PathRegularityConfig.IsMaster( regularity ) )
                {
                    parameter = "Master";
                }
                else
                {
                    parameter = "MonitorModeGroups.ERROR";
                }

                // Function names use the short parameter rather than the regularity, so a Master
                // regularity yields SelectMaster and SelectedMaster inside
                // MonitorMode.<regularity>Functions.
                FunctionId selectX     = new FunctionId( "Select" + parameter, AssignerRegularity.PerConsole );
                FunctionId selectedX   = new FunctionId( "Selected" + parameter, AssignerRegularity.PerConsole );
                FunctionGroup functionGroup = new FunctionGroup( "MonitorMode." + regularity + "Functions", AssignerRegularity.PerConsole, 0, 0 );
                functionGroup.AddFunction( selectX );
                functionGroup.AddFunction( selectedX );
            }
        }
    }
}
