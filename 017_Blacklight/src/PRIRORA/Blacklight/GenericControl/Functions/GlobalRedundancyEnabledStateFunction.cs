namespace PRIRORA.Blacklight.GenericControl.Functions
{
    using System.Diagnostics;
    using AssignerLib;
    using PRIRORA.IODevice;
    using JetBrains.Annotations;
    using NetworkTypes;
    using Severity;
    using StatusBarLib;
    using UtilsLib;

    #region Documentation
    /// <user_guide level="beginner">
    /// <topic_name>
    /// Global redundancy enabled
    /// </topic_name>
    /// <synopsis>
    /// Takes a boolean input that determines whether global redundancy is enabled or not.
    /// </synopsis>
    /// <indexterm>
    /// Global redundancy enabled
    /// </indexterm>
    /// <body>
    /// <para>
    /// This control allows you to enable/disable global redundancy. Any change to the global redundancy state will require a reboot of the system.
    /// This function replaces the Redundancy Disabled function that was previously implemented% on Blacklight hardware (See breaking change notes in SiBu 14).
    /// </para>
    /// <para>
    /// This redundancy state will be applied to all DSP cores in the system. When a two core system has redundancy enabled, the two cores are configured to work in a redundant pair.
    /// Should a fault be detected on one core, the system will switch to using the other core. When redundancy is disabled, each core works entirely independently.
    /// In this situation, if a fault is detected on a component running on one core, the functionality will move to the other core, but if a fault cannot be resolved the system will mute.
    /// </para>
    /// </body>
    /// </user_guide>
    #endregion Documentation
    public class GlobalRedundancyEnabledStateFunction : AssignerFunction
    {
        /// <summary>
        /// Protected so derived functions log to the same trace source.
        /// </summary>
        [NotNull]
        protected static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource(
                "Blacklight.GenericControl.Functions.GlobalRedundancyEnabledStateFunction");

        /// <summary>
        /// Receives every redundancy change, including the one from the constructor.
        /// </summary>
        [NotNull]
        private readonly ICanRequestSetRedundancyEnabledState m_configurableRedundancyEnabledStateComponent;

        /// <summary>Initializes a new instance of the <see cref="GlobalRedundancyEnabledStateFunction" /> class.</summary>
        /// <param name="functionId">The function id.</param>
        /// <param name="configurableRedundancyEnabledStateComponent">
        /// Used to get blacklight devices detected for input validity
        /// </param>
        /// <param name="initValue">initial value</param>
        public GlobalRedundancyEnabledStateFunction(
            FunctionId functionId,
            ICanRequestSetRedundancyEnabledState configurableRedundancyEnabledStateComponent,
            bool initValue)
            : base(functionId, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown

            , LedColourType.NotSet
            , true
            )
        {
            // Checked before the field is set, because ApplyRedundancyEnabled uses it on the next
            // line.
            PriroraAssert.Assert(configurableRedundancyEnabledStateComponent != null, "configurableRedundancyEnabledStateComponent is null");
            this.m_configurableRedundancyEnabledStateComponent = configurableRedundancyEnabledStateComponent;
            // The initial value is pushed to the component and the displays at construction, so
            // the hardware matches the control before any user input.
            this.ApplyRedundancyEnabled(initValue);
        }

        /// <summary>Processes the input.</summary>
        /// <param name="e">input val</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only boolean input is acted on; any other value type is dropped with no log or
            // status message.
            var boolValueEventArgs = e as BoolValueEventArgs;

            if (boolValueEventArgs == null)
            {
                return;
            }

            s_trace.TraceEvent(TraceEventType.Information, 0, "Input received: {0}", boolValueEventArgs.BoolValue);

            // Tells the user on the status bar before the request is made.
            StatusBar.SendMessage(new StatusMsgEventArgs($"Setting global redundancy state to: {(boolValueEventArgs.BoolValue ? "Enabled" : "Not Enabled")}"));

            this.ApplyRedundancyEnabled(boolValueEventArgs.BoolValue);
        }

        /// <summary>
        /// Requests the state change and then shows it on the displays, without waiting for the
        /// request to be confirmed.
        /// </summary>
        private void ApplyRedundancyEnabled(bool enabled)
        {
            this.m_configurableRedundancyEnabledStateComponent.RequestSetRedundancyEnabled(enabled);
            this.SendToDisplays(BoolValueEventArgs.GetBoolValueEventArgs(enabled));
        }
    }
}
