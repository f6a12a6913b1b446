/*
 * Selects between two path sources and shows the chosen path on its own display. The constructor
 * attaches three automatic controls by function id: a primary path, a secondary path and a
 * selector LED. Each path control stores its latest path. The selector stores whether its LED is
 * lit, which picks the secondary path when lit and the primary otherwise. Every change re-sends
 * the chosen path. Input goes the other way: it forwards an incoming value to whichever path
 * control is currently selected.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace GraphicsAssigner
{
    /// <summary>
    /// Select a path from MasterFaderPath
    /// or select a path from FocusFaderPath (other fader bank)
    /// </summary>
    public class NodeScope : AssignerFunction
    {

        /// <summary>
        /// 2 in - 1 out switch with LED.
        /// LED is on if one control is selected.
        /// Input 1 = MasterFaderPath
        /// Input 2 = FocusFaderPath (other fader bank)
        /// </summary>
        /// <param name="childHandler">UI AssignerGroup configuration Id</param>
        /// <param name="sessionPosition">function Id of MasterFaderPath control</param>
        /// <param name="idInstance">function Id of FocusFaderPath control</param>
        /// <param name="userDataAvailable">function Id of LED for this control</param>
        public NodeScope(string childHandler,
            NetworkFunctionId sessionPosition,
            NetworkFunctionId idInstance,
            NetworkFunctionId userDataAvailable)
            : base(childHandler, AssignerRegularity.MasterFader, 0, 0, DisplayAs.Led, 
                new RegularityRegularValueEventArgs(AssignerRegularity.None, 0),  
                InputValidity.Long, OutputValidity.Short, DisplayUnits.Count, LedColourType.None, true)
        {
            // The handler is subscribed before AssignById, so a value delivered during assignment
            // is still handled.
            primaryControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Function, 0, 0);
            primaryControl.DisplayChanged += OnPrimaryPathChanged;
            Assigner.TheAssigner.AssignById(primaryControl, sessionPosition, sessionPosition.Location);

            secondaryControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Function, 0, 0);
            secondaryControl.DisplayChanged += OnSecondaryPathChanged;
            Assigner.TheAssigner.AssignById(secondaryControl, idInstance, idInstance.Location);

            selectorControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Function, 0, 0);
            selectorControl.DisplayChanged += OnSelectorChanged;
            Assigner.TheAssigner.AssignById(selectorControl, userDataAvailable, userDataAvailable.Location);
        }
        #region "Fields"

        readonly AutoEventAssignerControl primaryControl;

        readonly AutoEventAssignerControl secondaryControl;
        readonly AutoEventAssignerControl selectorControl;

        /// <summary>
        /// Both paths start as default instances rather than null, so UpdateDisplay always has a
        /// value to send.
        /// </summary>
        RegularityRegularValueEventArgs primaryPath = new RegularityRegularValueEventArgs();
        RegularityRegularValueEventArgs secondaryPath = new RegularityRegularValueEventArgs();

        bool secondarySelected; // the latched state
        public static readonly SeverityTraceSource dataHandle = new SeverityTraceSource("MultiplePathSelectorFunction",
            SourceLevels.Information, true, false);
        #endregion

        #region "Methods"
        private void OnPrimaryPathChanged(object sender, ValueEventArgs e)
        {
            StorePath(e, ref primaryPath);
            dataHandle.TraceEvent(TraceEventType.Verbose, 0, "primary path changed");
            UpdateDisplay();
        }

        private void OnSecondaryPathChanged(object sender, ValueEventArgs e)
        {
            StorePath(e, ref secondaryPath);
            dataHandle.TraceEvent(TraceEventType.Verbose, 0, "secondary path changed");
            UpdateDisplay();
        }

        /// <summary>
        /// A value that is not a path leaves the stored path unchanged instead of clearing it.
        /// </summary>
        private void StorePath(ValueEventArgs value, ref RegularityRegularValueEventArgs path)
        {
            RegularityRegularValueEventArgs data = value as RegularityRegularValueEventArgs;
            if ((null == data) || (null == path))
            {
                return;
            }
            path = data;
        }

        private void OnSelectorChanged(object sender, ValueEventArgs e)
        {
            dataHandle.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");
            LedValueEventArgs displayData = e as LedValueEventArgs;

            // A lit LED of any status except Off selects the secondary path. A non-LED value
            // counts as unlit.
            secondarySelected = (null != displayData) && (displayData.LedStatus != LedStatus.Off);
            // Input validity follows the selection: Long while the secondary path is chosen, Short
            // otherwise.
            SetInputValidity(secondarySelected ? InputValidity.Long : InputValidity.Short, true);
            UpdateDisplay();
        }

        protected override void Input(ValueEventArgs e)
        {
            AutoEventAssignerControl selectedAssigner;
            if (secondarySelected)
            {
                selectedAssigner = secondaryControl;
            }
            else
            {
                selectedAssigner = primaryControl;
            }
            // Input sent to the selector is passed to the chosen source control, not shown on this
            // function's display.
            selectedAssigner.Send(e);
        }

        void UpdateDisplay()
        {
            // Example: the selector LED goes On, so secondarySelected becomes true and
            // secondaryPath is sent. An Off LED brings back primaryPath.
            RegularityRegularValueEventArgs outData = secondarySelected ? secondaryPath : primaryPath;
            SendToDisplays(outData);
        }
        #endregion
    }
}
