/*
 * Merges two path sources into one selected path. Three auto-event controls are bound by id to a
 * path A function, a path B function and a selector function. Each path change stores the latest
 * regularity/regular value for that path, and each selector change sets which path is chosen.
 * After any of these, the stored value of the chosen path is sent to this function's displays.
 * Input written to this function goes to the control of the chosen path.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PRIRORA.GraphicsAssignerLib
{
    public class MultiplePathSelectorFunction : AssignerFunction
    {
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource(nameof(MultiplePathSelectorFunction), SourceLevels.Information);

        readonly AutoEventAssignerControl pathAControl;
        readonly AutoEventAssignerControl pathBControl;
        readonly AutoEventAssignerControl pathSelectorControl;

        RegularityRegularValueEventArgs pathAValue = new RegularityRegularValueEventArgs();
        RegularityRegularValueEventArgs pathBValue = new RegularityRegularValueEventArgs();
        /// <summary>
        /// Starts false, so path A is chosen until the selector reports a lit LED.
        /// </summary>
        bool pathBSelected;
        
        public MultiplePathSelectorFunction(string name, NetworkFunctionId pathAFunctionId, NetworkFunctionId pathBFunctionId, NetworkFunctionId pathSelectorFuntionId)
            : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsRegularityAndRegular,  new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, 0), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // Each control relays the display changes of the network function named by its id into
            // the handlers below.
            pathAControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            pathAControl.DisplayChanged += OnPathAChanged;
            Assigner.TheAssigner.AssignById(pathAControl, pathAFunctionId);

            pathBControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            pathBControl.DisplayChanged += OnPathBChanged;
            Assigner.TheAssigner.AssignById(pathBControl, pathBFunctionId);

            pathSelectorControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            pathSelectorControl.DisplayChanged += OnPathSelectorChanged;
            Assigner.TheAssigner.AssignById(pathSelectorControl, pathSelectorFuntionId);
        }

        void OnPathAChanged(object sender, ValueEventArgs e)
        {
            // The value is stored before sending, so the send picks up this change. If the change
            // is on the path not chosen, the chosen path's value is sent again unchanged.
            UpdatePathValue(e, ref pathAValue);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "primary path changed");
            SendSelectedPath();
        }
        void OnPathBChanged(object sender, ValueEventArgs e)
        {
            UpdatePathValue(e, ref pathBValue);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "secondary path changed");
            SendSelectedPath();
        }

        /// <summary>
        /// Only RegularityRegularValueEventArgs replace the stored value, and the incoming object
        /// itself is kept. Args of other types are ignored and the previous value stays. Before a
        /// path's first change its stored value is a default-constructed args object.
        /// </summary>
        void UpdatePathValue(ValueEventArgs args, ref RegularityRegularValueEventArgs target)
        {
            var aData = args as RegularityRegularValueEventArgs;
            if (aData == null || target == null) return;

            target = aData;
        }
        void OnPathSelectorChanged(object sender, ValueEventArgs e)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "path Selector changed");
            var aData = e as LedValueEventArgs;
            // Any LED status other than Off chooses path B. An Off LED or args that are not LED
            // args choose path A.
            pathBSelected = aData != null && aData.LedStatus != LedStatus.Off;
            SetInputValidity(pathBSelected ? InputValidity.InputValid : InputValidity.InputValid, true);
            SendSelectedPath();
        }

        /// <summary>
        /// Writes go to the same source that is being displayed.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            (pathBSelected ? pathBControl : pathAControl).Send(e);
        }

        void SendSelectedPath()
        {
            // For example, with the selector LED on, the stored path B value is sent even if path
            // A changed last.
            var aData = pathBSelected ? pathBValue : pathAValue;
            SendToDisplays(aData);
        }
    }
}
