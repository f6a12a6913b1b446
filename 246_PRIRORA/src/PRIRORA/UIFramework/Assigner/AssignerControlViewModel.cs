using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Base of the view models that stand for one assigner control. BuildAssignerControl makes the
    /// control (an EventAssignerControl, registered with the assigner) under a name in a scope; the
    /// function assigned to it then prepares (its validity, colour and legend are kept here) and
    /// displays through HandlePrepare and HandleDisplay, and requests go to the function through
    /// EventAssignerControl.Send.
    /// </summary>
    public abstract class AssignerControlViewModel : ViewModel, IBuildsAssignerControl
    {
        /// <summary>The trace of the view models' controls (a function's value of a type they do not take).</summary>
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("AssignerControlViewModel");

        private static IProvidesSurfaceId surfaceIdProvider;

        private OutputValidity outputValid;
        private InputValidity inputValid;
        private LedColourType mainColour;
        private string longFunctionLegend = string.Empty;

        /// <summary>The control, or null while none is built.</summary>
        public EventAssignerControl EventAssignerControl { get; private set; }

        /// <summary>
        /// The update hints its owner shares with the view model (a strip's: whether the strip is
        /// shown, so that hidden strips' views may update at low priority); null when none is set.
        /// </summary>
        public IViewModelUpdateParams PrepareDisplayUpdateParams { get; set; }

        public bool HasBuiltControl
        {
            get { return EventAssignerControl != null; }
        }

        /// <summary>The ID of the built control, or null while none is built.</summary>
        public ControlId ControlId
        {
            get { return EventAssignerControl?.Id; }
        }

        /// <summary>The output validity of the last prepare.</summary>
        public OutputValidity OutputValid
        {
            get { return outputValid; }
            protected set
            {
                if (value == outputValid)
                    return;
                outputValid = value;
                OnPropertyChanged(nameof(OutputValid));
                OutputValidityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler OutputValidityChanged;

        /// <summary>The input validity of the last prepare.</summary>
        public InputValidity InputValid
        {
            get { return inputValid; }
            protected set
            {
                if (value == inputValid)
                    return;
                inputValid = value;
                OnPropertyChanged(nameof(InputValid));
                InputValidityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler InputValidityChanged;

        /// <summary>The colour of the assigned function.</summary>
        public LedColourType MainColour
        {
            get { return mainColour; }
            protected set
            {
                if (value == mainColour)
                    return;
                mainColour = value;
                OnPropertyChanged(nameof(MainColour));
                MainColourChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler MainColourChanged;

        /// <summary>The longest legend of the assigned function.</summary>
        public string LongFunctionLegend
        {
            get { return longFunctionLegend; }
            protected set
            {
                if (value == longFunctionLegend)
                    return;
                longFunctionLegend = value;
                OnPropertyChanged(nameof(LongFunctionLegend));
            }
        }

        /// <summary>
        /// Sets the surface whose id the values sent by every view model's control carry (the
        /// surface that touched the function), for the programs that serve a surface.
        /// </summary>
        public static void SetSurfaceIdProvider(IProvidesSurfaceId provider)
        {
            surfaceIdProvider = provider;
        }

        /// <summary>
        /// Builds the control named controlName in the scope, in place of any control built before.
        /// </summary>
        public bool BuildAssignerControl(AssignerScope assignerScope, string controlName)
        {
            DestroyAssignerControl();
            var control = new SurfaceEventAssignerControl(assignerScope.GetControlId(controlName));
            control.PrepareChanged += Control_PrepareChanged;
            control.DisplayChanged += Control_DisplayChanged;
            EventAssignerControl = control;
            LoadComplete();
            return true;
        }

        /// <summary>
        /// What a view model does once its control is built (the status bar makes itself the
        /// control's default message display).
        /// </summary>
        protected virtual void LoadComplete()
        {
        }

        /// <summary>
        /// Builds the control named controlName in the scope; false when it is not built.
        /// </summary>
        public bool ConfigureAndLoadAssignerControl(AssignerScope assignerScope, string controlName)
        {
            return BuildAssignerControl(assignerScope, controlName);
        }

        /// <summary>
        /// Deassigns the built control's function and removes the control from the assigner; false
        /// when no control is built.
        /// </summary>
        public bool DestroyAssignerControl()
        {
            var control = EventAssignerControl;
            if (control == null)
                return false;
            control.PrepareChanged -= Control_PrepareChanged;
            control.DisplayChanged -= Control_DisplayChanged;
            control.PrepareForDestroy();
            EventAssignerControl = null;
            return true;
        }

        /// <summary>
        /// Takes the prepare of the assigned function, once its validity, colour and legend are
        /// stored.
        /// </summary>
        protected virtual void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
        }

        /// <summary>
        /// Takes a value of the assigned function.
        /// </summary>
        protected virtual void HandleDisplay(ValueEventArgs valueEventArgs)
        {
        }

        private void Control_PrepareChanged(object sender, PrepareEventArgs e)
        {
            OutputValid = e.OutputValid;
            InputValid = e.InputValid;
            MainColour = e.BaseColour;
            LongFunctionLegend = e.LongestLegend() ?? string.Empty;
            HandlePrepare(e);
        }

        private void Control_DisplayChanged(object sender, ValueEventArgs e)
        {
            HandleDisplay(e);
        }

        /// <summary>
        /// The view models' control: what it sends carries the provider's surface id, where one is known.
        /// </summary>
        private sealed class SurfaceEventAssignerControl : EventAssignerControl
        {
            public SurfaceEventAssignerControl(ControlId controlId) : base(controlId) { }

            public override void Send(ValueEventArgs e)
            {
                SurfaceId? surfaceId = surfaceIdProvider?.GetSurfaceId();
                if (surfaceId.HasValue && e.SurfaceId != surfaceId.Value)
                {
                    // A copy, as the values sent may be shared ones (GetEnumValueEventArgs, TouchOn).
                    e = (ValueEventArgs)e.Clone();
                    e.SurfaceId = surfaceId.Value;
                }
                base.Send(e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                DestroyAssignerControl();
            base.Dispose(disposing);
        }
    }
}
