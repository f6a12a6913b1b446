using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using System;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Controls the insert processor properties for the insert menu.
    /// Includes an assigner control on the menu and an input on the current processor.
    /// </summary>
    internal class InsertMenuController
    {
        /// <summary>
        /// Creates an instance of assigner control with given name.
        /// </summary>
        /// <param name="insertMenu">Insert slot suffix of the menu.</param>
        public InsertMenuController(string insertMenu = "")
        {
            // The controller starts off with no content, i.e. None and regular -1, before any
            // display event arrives.
            IsOn = false;
            RemoveTeltanex();
            _insertMenu = insertMenu;
            // Both controls are auto-event controls, so their display and prepare results arrive
            // through the events subscribed below.
            _inputSelectAssignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            _contentAssignerControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            SwitchControl.DisplayChanged += this.OnSwitchDisplay;
            ContentControl.PrepareChanged += this.OnContentPrepare;
            ContentControl.DisplayChanged += this.OnContentDisplay;
            // The switch binds to "Bay.SelectInsert" plus the suffix, e.g. "Bay.SelectInsertB" for
            // menu "B".
            Assigner.TheAssigner.AssignByName(this.SwitchControl, @"Bay.SelectInsert" + insertMenu, AssignerRegularity.Control, 0, 0, AssignerFunctionLocation.Bay);
        }

        /// <summary>
        /// Gets the underlying assigner control for displaying switch LED.
        /// </summary>
        public AutoEventAssignerControl SwitchControl
        {
            get { return _inputSelectAssignerControl; }
        }

        /// <summary>
        /// Gets the underlying assigner control for displaying insert modes.
        /// </summary>
        public AutoEventAssignerControl ContentControl
        {
            get { return _contentAssignerControl; }
        }

        /// <summary>
        /// Gets a value indicating whether insert selection is enabled.
        /// </summary>
        public bool IsOn
        {
            get
            {
                return _isInsertOn;
            }
            private set
            {
                _isInsertOn = value;
            }
        }

        /// <summary>
        /// Kind of content currently inserted in current layer in current path.
        /// </summary>
        public AssignerRegularity InsertContentRegularity
        {
            get
            {
                return _insertContentRegularity;
            }

            private set
            {
                _insertContentRegularity = value;
            }
        }

        /// <summary>
        /// Content ID currently inserted in current layer in current path.
        /// </summary>
        public int InsertContentRegular
        {
            get
            {
                return _insertRegular;
            }

            private set
            {
                _insertRegular = value;
            }
        }

        /// <summary>
        /// called during an input switch press from the menu.
        /// </summary>
        public event EventHandler<ValueEventArgs> ValueInputSelected;

        /// <summary>
        /// called when the content on the menu is displayed.
        /// </summary>
        public event EventHandler<ValueEventArgs> ValueContentSelected;

        /// <summary>
        /// Input notification on switch from the Menu.
        /// </summary>
        /// <param name="source">Not used.</param>
        /// <param name="eventArgs">Switch LED value.</param>
        public void OnSwitchDisplay(object source, ValueEventArgs eventArgs)
        {
            if (eventArgs is LedValueEventArgs switchLed)
            {
                // Only LED status On2 counts as selected; every other status turns selection off.
                IsOn = switchLed.LedStatus == LedStatus.On2;
                // Selection is reported only while the current content is a processor instance.
                if (IsOn && InsertContentRegularity == AssignerRegularity.ProcessorInstance)
                {
                    ValueInputSelected?.Invoke(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// handle content prepare.
        /// </summary>
        /// <param name="source">Not used.</param>
        /// <param name="eventArgs">Prepare input.</param>
        public void OnContentPrepare(object source, PrepareEventArgs eventArgs)
        {
            // Content that is no longer valid as an instrument output is cleared so stale slot
            // data is not reported.
            if (eventArgs.OutputValid != OutputValidity.Instrument)
            {
                this.RemoveTeltanex();
            }
        }

        /// <summary>
        /// handle content insert.
        /// </summary>
        /// <param name="source">Not used.</param>
        /// <param name="eventArgs">Reval.</param>
        public void OnContentDisplay(object source, ValueEventArgs eventArgs)
        {
            // Anything other than a rack-slot id clears the content; the event then fires only
            // when the new content is a processor instance.
            if (eventArgs is EffectsRackSlotIdValueEventArgs value)
            {
                this.UpdatePicture(value.Regularity, value.Regular);
            }
            else
            {
                this.RemoveTeltanex();
            }
            if (IsOn && InsertContentRegularity == AssignerRegularity.ProcessorInstance)
            {
                ValueContentSelected?.Invoke(this, eventArgs);
            }
        }

        /// <summary>
        /// Remove the content from the menu.
        /// </summary>
        public void RemoveTeltanex()
        {
            this.InsertContentRegularity = AssignerRegularity.None;
            this.InsertContentRegular = -1;
        }

        /// <summary>
        /// update the content on the menu
        /// </summary>
        /// <param name="regularity">New value for content regularity.</param>
        /// <param name="regular">new value fro content ID.</param>
        public void UpdatePicture(AssignerRegularity regularity, int regular)
        {
            this.InsertContentRegular = regular;
            this.InsertContentRegularity = regularity;
        }

        /// <summary>
        /// Update the control binding depending on the regularity. <br/>
        /// If the processor isn't supporting any insert point, the entry assigner control is deassigned.
        /// </summary>
        /// <param name="processorRegularity">Processor's regularity.</param>
        /// <param name="processorRegular">Processor's regular.</param>
        public void UpdateAssignedProcessor(AssignerRegularity processorRegularity, int processorRegular)
        {
            // The content control is unbound when there is no processor or the processor has no
            // insert; menu "B" also needs a second insert.
            if (processorRegularity == AssignerRegularity.None || !PathRegularityConfig.HasOneOrMoreInserts(processorRegularity)
                || (_insertMenu == "B" && !PathRegularityConfig.HasTwoInserts(processorRegularity)))
            {
                Assigner.TheAssigner.Assign(this.ContentControl, Assigner.TheAssigner.NoFunction);
            }
            else
            {
                // The content binds to "InsertRackSlot" plus the suffix on the processor, e.g.
                // "InsertRackSlotB".
                Assigner.TheAssigner.AssignByName(this.ContentControl, "InsertRackSlot" + _insertMenu, processorRegularity, processorRegular, 0, AssignerFunctionLocation.IOR);
            }
        }

        private readonly AutoEventAssignerControl _inputSelectAssignerControl;
        private readonly AutoEventAssignerControl _contentAssignerControl;
        private bool _isInsertOn;
        private AssignerRegularity _insertContentRegularity;
        private int _insertRegular;
        private readonly string _insertMenu;
    }
}
