namespace PRIRORA.Blacklight.GenericControl.Functions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using AudioEngineLib;
    using JetBrains.Annotations;
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.SettingsViewer;

    #region Documentation // Note: this is placed here to make it easier to navigate between the control and the audio engine property
    /// <user_guide level="intermediate">
    /// <topic_name>
    /// Physical Port Mode
    /// </topic_name>
    /// <synopsis>
    /// Instruct the hardware driver as to which physical port to use for Blacklight connections.
    /// </synopsis>
    /// <indexterm>
    /// Physical Port Mode
    /// </indexterm>
    /// <body>
    /// <para>
    /// Some Blacklight products, specifically AV25 RL-L and MADI64 RL-L, have two physical connectors capable of accommodating one or two Blacklight
    /// devices. On these devices, this setting controls which connector is in use for Blacklight.
    /// </para>
    /// <para>
    /// If Normal is selected, Blacklight connectors are at the same location as XLight connectors.
    /// </para>
    /// <para>
    /// If Blacklight only is selected, Blacklight connectors replace XLight connectors at the location. The use of XLight connections to
    /// Blacklight ports is no longer possible. 
    /// </para>
    /// <para>
    /// Blacklight Port Mode Entry and Core Redundancy controls usually become invalid if Blacklight only is selected.
    /// </para>
    /// <para>
    /// This parameter is accessible during initial audio desk creation only, and cannot be changed at runtime. It is visible in the Custom Audio Desk
    /// dialog in SiVi or LQ Controller, under the Options node. In VSC it is visible in the Audio Engine Properties dialog, as well as in SiVi and RC32e.
    /// </para>
    /// </body>
    /// </user_guide>
    #endregion // Documentation

    ///<user_guide>
    ///<section>
    ///<topic_name>
    ///User Options
    ///</topic_name>
    ///<synopsis>
    ///Choose if configurable options are shown to the user, if configurable options are hidden from the user, or if the configurable options are taken 
    ///into consideration only in certain users modes in a dual user mode session.
    ///</synopsis>
    ///<indexterm>
    ///User Options
    ///</indexterm>
    ///<body>
    ///<para>
    ///The visibility of the Physical Port Mode control in the GUI is determined by the User Options Visibility function:
    ///</para>
    ///<para>
    ///If user options visibility is <i>Selectable by in-console users</i>, then the control is visible in the Custom Surface setup UI and
    ///is included in the Custom Surface Config file
    ///</para>
    ///<para>
    ///If user options visibility is <i>Configurable in dual user systems</i>, then the control is visible in the Custom Surface setup UI
    ///and is included in the <span role="italic">*</span>.custom file. The contents of the config file are applied only when the second user type is online.
    ///</para>
    ///<para>
    ///If user options visibility is <i>Hidden from active users</i>, then the control is <i>not</i> visible in the Custom Surface setup UI but
    ///is included in the [Surface] section of the Custom Surface Config file.
    ///</para>
    ///</body>
    ///</section>
    ///</user_guide>
    ///<user_guide>
    /// <section>
    ///<topic_name>
    ///Core Partition Allocation Control
    ///</topic_name>
    ///<synopsis>
    ///Controls the number of cores that are used by components that are either not defined in resources, or defined in resources but do not
    ///specify which cores to use. Not available on AV25 RL/L.
    ///</synopsis>
    ///<indexterm>
    ///Core Partition Allocation Control
    ///</indexterm>
    ///<body>
    ///<para>
    /// This control is hidden from typical users. To enable this control:
    ///</para>
    ///<para>
    /// <ol>
    ///   <li>
    ///     <p>Switch to Expert User Mode.</p>
    ///   </li>
    ///   <li>
    ///     <p>Right-click the Maintenance button.</p>
    ///   </li>
    ///   <li>
    ///     <p>Enable the control you want to use as follows:</p>
    ///     <p><b>Configuration</b>: Enable Option Card Config, DSP Allocation or Digital InOut Allocation</p>
    ///     <p><b>Hardware</b>: Enable Clock Source, I2S Audio Format, Option Card Status, Blacklight Enable, Blacklight Port Mode Entry,
    ///       Redundancy Disable, Core Partition Allocation, Core Partition Allocation Status</p>
    ///     <p><b>Clocking</b>: Enable PLL Control</p>
    ///   </li>
    /// </ol>
    /// </para>
    ///</body>
    ///</section>
    ///</user_guide>
    public class PhysicalPortModeFunction :
        EnumGenericFunction<PhysicalPortMode>, IProvidesPhysicalPortMode
    {
        /// <summary>
        /// Only the instance with Regular index 1 writes to the hardware; other instances only
        /// raise the event.
        /// </summary>
        private const int c_blacklightPortOne = 1;

        [NotNull]
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("PhysicalPortModeFunction", SourceLevels.Information);

        /// <summary>
        /// Models on which port 2 starts on the XLight connector.
        /// </summary>
        [NotNull]
        private static readonly HashSet<Model> s_modelsThatBlacklightonePortCanBePhysicalPortMode =
            new HashSet<Model>
            {
                Model.L100,
                Model.L100Plus,
                Model.L200,
                Model.L200Plus,
            };

        /// <summary>
        /// Models whose hardware controller is told about physical port mode changes.
        /// </summary>
        [NotNull]
        private static readonly HashSet<Model> s_modelsThatPhysicalPortModeCanBeSetOn =
            new HashSet<Model>
            {
                Model.L300,
                Model.L500,
                Model.L350,
                Model.L550,
                Model.L450,
                Model.L650,
            };

        /// <summary>
        /// Allowed values and legends shared by all instances.
        /// </summary>
        public static readonly PhysicalPortMode[] ValidModes = GenericControl.BlacklightPortModeHelper.ValidPhysicalPortModes();
        public static readonly string[] Legends = { "PPM", "PhysicalPortMode" };

        /// <summary>
        /// Stored once at construction so UpdateHardware and the event do not cast the assigner
        /// each time.
        /// </summary>
        private readonly int m_assignerRegularity;

        /// <summary>
        /// Explicit backing field so the event can be raised through a null-conditional call.
        /// </summary>
        [CanBeNull]
        private EventHandler m_physicalPortModeChanged;

        /// <summary>Occurs when [Physical port mode changed].</summary>
        public event EventHandler PhysicalPortModeChanged
        {
            add => this.m_physicalPortModeChanged += value;

            remove => this.m_physicalPortModeChanged -= value;
        }

        /// <summary>Initializes a new instance of the <see cref="PhysicalPortModeFunction" /> class.</summary>
        /// <param name="functionId">The function id.</param>
        /// <param name="legends">The legends.</param>
        /// <param name="initValue">Init val.</param>
        /// <param name="validEntries">The valid entries.</param>
        public PhysicalPortModeFunction(
            [NotNull] FunctionId functionId,
            [NotNull] [ItemNotNull] string[] legends,
            [NotNull] EnumValueEventArgs<PhysicalPortMode> initValue,
            [NotNull] [ItemNotNull] IEnumerable<PhysicalPortMode> validEntries)
            : base(initValue, validEntries, false)
        {
            this.SetFunctions(
                new PhysicalAssignment(functionId, legends, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));

            // Must come after SetFunctions, because GenericAssignerFunction is assigned there.
            this.m_assignerRegularity = ((AssignableFunction)this.GenericAssignerFunction).Id.Regular;
        }

        /// <summary>Gets or sets the physical port mode.</summary>
        public PhysicalPortMode PhysicalPortMode
        {
            get => this.CurrentEnumValue.EnumValue;
            set => this.SetValue(EnumValueEventArgs<PhysicalPortMode>.GetEnumValueEventArgs(value), false, FunctionNewValueOrigin.Unknown);
        }

        /// <summary>Gets the initialize value.</summary>
        /// <param name="portNumber">The port number.</param>
        /// <param name="model">The model.</param>
        /// <returns>PhysicalPortMode</returns>
        public static PhysicalPortMode GetInitValue(int portNumber, Model model)
        {
            // Only port 2 on the listed models starts as XLight; every other port and model starts
            // as Blacklight.
            if (portNumber == 2 && s_modelsThatBlacklightonePortCanBePhysicalPortMode.Contains(model))
            {
                return PhysicalPortMode.XLight;
            }

            return PhysicalPortMode.Blacklight;
        }

        /// <summary>Updates the rendering of the function to reflect the current parameter values.</summary>
        protected override void UpdateHardware()
        {
            // The model is read on every update, so a change in the current model is picked up
            // without rebuilding.
            var systemModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

            if ((this.m_assignerRegularity == c_blacklightPortOne) && s_modelsThatPhysicalPortModeCanBeSetOn.Contains(systemModel))
            {
                // Goes through the AudioEngine singleton's controller, so AudioEngine must be set
                // up before the first update.
                AudioEngine.Instance.PhysicalPortModeHardwareController.SetPhysicalPortMode(this.CurrentEnumValue.EnumValue);
            }

            // Raised on every update, even when the hardware was not written.
            this.RaisePhysicalPortModeChanged();
        }

        private void RaisePhysicalPortModeChanged()
        {
            // The Regular index is passed so handlers can tell which port changed.
            this.m_physicalPortModeChanged?.Invoke(this, new PhysicalPortModeEventArgs(this.CurrentEnumValue, this.m_assignerRegularity));
        }

        /// <summary>
        /// GenericAssignerFunction for the Physical Port Mode function.
        /// </summary>
        private class PhysicalAssignment : EnumGenericAssignerFunction<PhysicalPortMode>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PhysicalAssignment" /> class.
            /// </summary>
            /// <param name="functionId">The function id.</param>
            /// <param name="legends">The legends.</param>
            /// <param name="function">The Physical Port Mode function.</param>
            public PhysicalAssignment(
                [NotNull] FunctionId functionId,
                [NotNull] string[] legends,
                [NotNull] EnumGenericFunction<PhysicalPortMode> function)
                : base(
                    functionId.Name,
                    functionId.Regularity,
                    functionId.Regular,
                    functionId.Index,
                    legends,
                    function,
                    DisplayAs.DisplayAsEnum)
            {
            }

            /// <summary>
            /// Reads value. If ignoreAction is false, returns the read value. If ignoreAction is true, returns the currentDisplayValue.
            /// </summary>
            /// <param name="currentDisplayValue">The current display value.</param>
            /// <param name="currentUngroupedValue">The current ungrouped value.</param>
            /// <param name="linkedRawInputVal">The linked raw input val.</param>
            /// <param name="ignoreAction">if set to <c>true</c> [ignore action].</param>
            /// <returns>
            /// The read value.
            /// </returns>
            [NotNull]
            public override ValueEventArgs AssignerAction(
                [NotNull] ValueEventArgs currentDisplayValue,
                [NotNull] ValueEventArgs currentUngroupedValue,
                [NotNull] ValueEventArgs linkedRawInputVal,
                out bool ignoreAction)
            {
                // Same pattern as the port-mode assigner: the base decides, this override only
                // logs inputs that were applied.
                var assignerAction = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

                if (ignoreAction)
                {
                    return assignerAction;
                }

                s_trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "PhysicalPortModeFunction {0} received input {1} from {2} so applying {3}.",
                    this.Name,
                    linkedRawInputVal,
                    linkedRawInputVal.SurfaceId,
                    assignerAction);

                return assignerAction;
            }
        }
    }
}
