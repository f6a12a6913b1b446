using System;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Events;
using PRIRORA.Control;
using PRIRORA.Graphics;
using PRIRORA.Graphics.WPF;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.ConnectivityDiscovery;
using Unison.Utils.Deserialisation;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes.Graphics;

namespace GraphicsAssigner
{
    /// <summary>
    /// Shows a meter chosen through two helper controls. On a thread-pool thread, the first helper
    /// is assigned to the function named by the constructor's last argument. Each path value that
    /// helper displays reassigns the second helper: to "Meter" for that path, or to "No Function"
    /// when unassigned. The meter helper's prepare data and display values are then adopted as this
    /// function's own. User input has no effect.
    /// </summary>
    public class PluginEditor : DisableableAssignerFunction
    {
        /// <summary>
        /// Trace source used only to log failures of the background assignment.
        /// </summary>
        private static readonly SeverityTraceSource childHandler = new SeverityTraceSource("MasterMeterDisplayFunction", true);

        /// <summary>
        /// Name of the function the first helper is assigned to, set once in the constructor.
        /// </summary>
        private string filterCache;
        private readonly AutoEventAssignerControl currentQuery;
        private readonly AutoEventAssignerControl userDataLength;

        public PluginEditor(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, string containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.FaderWithPoint, null, InputValidity.SingleChannel, OutputValidity.SingleChannel,
                   DisplayUnits.Analogue, LedColourType.None)
        {
            this.filterCache = containerInstance;
            this.currentQuery = new AutoEventAssignerControl(childHandler + "_HelperCtrl", AssignerRegularity.NoGroup, 0, 0);
            ((EventAssignerControl)this.currentQuery).DisplayChanged += new EventHandler<ValueEventArgs>(this.HideOptions);
            this.userDataLength = new AutoEventAssignerControl(childHandler + "_Meter_HelperCtrl", AssignerRegularity.NoGroup, 0, 0);
            ((EventAssignerControl)this.userDataLength).PrepareChanged += new EventHandler<PrepareEventArgs>(this.FormatBookmark);
            ((EventAssignerControl)this.userDataLength).DisplayChanged += new EventHandler<ValueEventArgs>(this.NavigateToolbox);
            // The assignment runs on a thread-pool thread, so the constructor returns before the
            // first helper is assigned.
            ThreadPool.QueueUserWorkItem(RebuildLine);
        }

        private void RebuildLine(object childHandler)
        {
            try
            {
                // CloseConfig("FunctionConnect") is paired with DisableNode in the finally block,
                // so DisableNode runs whether the assignment succeeds or throws.
                Utils.ControlProviderPaneSite.CloseConfig("FunctionConnect");
                Assigner.TheAssigner.AssignByName(this.currentQuery, this.filterCache, AssignerRegularity.Graphics, 0, 0,
                    AssignerFunctionLocation.MenuEdit);
            }
            catch (Exception e)
            {
                // The exception is logged at Error level and not rethrown. An unhandled exception
                // on a thread-pool thread would end the process.
                PluginEditor.childHandler.TraceEvent(TraceEventType.Error, 0, "MasterMeterDisplayFunction: {0}", new object[] {e});
            }
            finally
            {
                Utils.ControlProviderPaneSite.DisableNode();
            }
        }

        private void HideOptions(object childHandler, ValueEventArgs sessionPosition)
        {
            RegularityRegularValueEventArgs e = sessionPosition as RegularityRegularValueEventArgs;
            // None leaves the meter helper as it is.
            if (e.Regularity == AssignerRegularity.None)
                return;
            if (e.Regularity == AssignerRegularity.Unassigned)
            {
                // An unassigned path parks the meter helper on "No Function" with disabled
                // regularity.
                Assigner.TheAssigner.AssignByName(this.userDataLength, "No Function", AssignerRegularity.Disabled, 0, 0, AssignerFunctionLocation.AssignerDefault);
            }
            else
            {
                // The meter follows the displayed regularity and its Regular number, with the
                // third number fixed at 0.
                Assigner.TheAssigner.AssignByName(this.userDataLength, "Meter", e.Regularity, e.Regular, 0, AssignerFunctionLocation.MenuTools);
            }
        }

        private void NavigateToolbox(object childHandler, ValueEventArgs sessionPosition)
        {
            this.SendToDisplays(sessionPosition);
        }

        /// <summary>
        /// Takes the meter's prepare data object as this function's own and re-prepares, so this
        /// fader's range tracks the meter.
        /// </summary>
        private void FormatBookmark(object childHandler, PrepareEventArgs sessionPosition)
        {
            this.PrepareData = sessionPosition;
            this.PrepareAgain();
        }

        protected override void Input(ValueEventArgs e)
        {

        }
    }
}
