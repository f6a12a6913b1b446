namespace PRIRORA.GraphicsAssignerLib.Layers
{
    using System;
    using System.Diagnostics;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Manages the control that shows or hides the oscillator layer.
    /// </summary>
    public class FactoryTileManager : Singleton<FactoryTileManager>
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("FactoryTileManager");

        /// <summary>
        /// Backing for <see cref="OscVisibleControl"/>.
        /// </summary>
        private AutoEventAssignerControl oscVisibleControl;

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryTileManager"/> class.
        /// </summary>
        public FactoryTileManager()
        {
            // The control is created and its display handler attached before Init assigns any
            // function, so the first value sent after assignment is not missed.
            this.OscVisibleControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            ((EventAssignerControl)this.OscVisibleControl).DisplayChanged += OscVisibleChanged;
        }

        /// <summary>
        /// Gets or sets the control that follows the oscillator visible function.
        /// </summary>
        public AutoEventAssignerControl OscVisibleControl
        {
            get
            {
                return this.oscVisibleControl;
            }

            set
            {
                this.oscVisibleControl = value;
            }
        }

        /// <summary>
        /// Assigns the oscillator visible function to the control.
        /// </summary>
        public void Init()
        {
            // Init must be called after construction; until then the control follows no function
            // and the layer is never toggled.
            Assigner.TheAssigner.AssignById(
                (AssignableControl)this.OscVisibleControl,
                new FunctionId("OscVisible", AssignerRegularity.PerConsole, 0, 0),
                AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Shows or hides the layer when the oscillator visible value changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The value arguments.
        /// </param>
        private static void OscVisibleChanged(object sender, EventArgs e)
        {
            // Only boolean values switch the layer; any other argument type is traced as an error
            // and leaves the layer unchanged.
            if (e is BoolValueEventArgs boolValue)
            {
                Singleton<LayerManager>.Instance.DeployTeltanex(boolValue.BoolValue);
                return;
            }

            TraceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "{0} received invalid input of type {1}.",
                nameof(OscVisibleChanged),
                e.GetType());
        }
    }
}
