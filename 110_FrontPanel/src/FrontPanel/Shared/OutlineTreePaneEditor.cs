/*
 * Tracks one insert switch and the rack slot that its content control is showing. The switch
 * control is assigned to "Bay.SelectInsert", and its displays go to RegisterAddin. The content
 * control's prepare and display events go to ViewMemory and FindAspect, and ListEmulator assigns
 * the content control to a slot. Both events fire only while the switch LED is on and the recorded
 * slot regularity is InsertRackSlotE.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    internal class OutlineTreePaneEditor
    {
        #region Public Constructors

        /// <summary>
        /// ExitTemplate runs before the controls exist; it only sets the slot fields to Mixer and
        /// -1.
        /// </summary>
        public OutlineTreePaneEditor(string identifierOverride = "")
        {
            IsOn = false;
            ExitTemplate();

            this._identifierOverride = identifierOverride;
            // Both controls start as "Automatic" on InsertRackSlotA with indices 0 and 0;
            // ListEmulator later reassigns the content control.
            switchControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.InsertRackSlotA, 0, 0);
            contentControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.InsertRackSlotA, 0, 0);

            SwitchControl.DisplayChanged += RegisterAddin;
            ContentControl.PrepareChanged += ViewMemory;
            ContentControl.DisplayChanged += FindAspect;

            Assigner.TheAssigner.AssignByName(SwitchControl, "Bay.SelectInsert", AssignerRegularity.Kernel, 0, 0, AssignerFunctionLocation.Default);
        }

        #endregion

        #region Public Properties

        public AutoEventAssignerControl SwitchControl
        {
            get { return switchControl; }
        }

        public AutoEventAssignerControl ContentControl
        {
            get { return contentControl; }
        }

        public bool IsOn
        {
            get { return isOn; }
            private set { isOn = value; }
        }

        public AssignerRegularity InsertContentRegularity
        {
            get { return insertContentRegularity; }
            private set { insertContentRegularity = value; }
        }

        public int InsertContentRegular
        {
            get { return insertContentRegular; }
            private set { insertContentRegular = value; }
        }
        #endregion
        #region Nonpublic Fields
        private readonly AutoEventAssignerControl switchControl;
        private readonly AutoEventAssignerControl contentControl;
        private bool isOn;
        private AssignerRegularity insertContentRegularity;
        private int insertContentRegular;
        private readonly string _identifierOverride;
        #endregion
        #region Public Events

        public event EventHandler<ValueEventArgs> inRegister;
        public event EventHandler<ValueEventArgs> outRegister;

        #endregion // Public Events


        #region Public Methods

        /// <summary>
        /// Non-LED values are ignored. Example: an LED value of On while the slot regularity is
        /// InsertRackSlotE sets IsOn and raises inRegister with the same value; an LED value of Off
        /// clears IsOn and raises nothing.
        /// </summary>
        public void RegisterAddin(object sender, ValueEventArgs value)
        {
            LedValueEventArgs ledValue = value as LedValueEventArgs;
            if (ledValue != null)
            {
                IsOn = ledValue.LedStatus == LedStatus.On;
                if (IsOn && InsertContentRegularity == AssignerRegularity.InsertRackSlotE)
                {
                    inRegister?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Any prepare whose output is not Validated resets the recorded slot to Mixer and -1,
        /// which keeps both events from firing until a slot display arrives.
        /// </summary>
        public void ViewMemory(object sender, PrepareEventArgs e)
        {
            if (e.OutputValid != OutputValidity.Validated)
            {
                ExitTemplate();
            }
        }

        /// <summary>
        /// The slot is updated before the check, so the event reflects the value just displayed.
        /// Example: with IsOn true, a slot display of InsertRackSlotE, 2 records E and 2 and raises
        /// outRegister. Any other value type resets the slot to Mixer and raises nothing.
        /// </summary>
        public void FindAspect(object sender, ValueEventArgs value)
        {
            EffectsRackSlotIdValueEventArgs effectsRackInfoValue = value as EffectsRackSlotIdValueEventArgs;
            if (effectsRackInfoValue != null)
            {
                UnregisterConfig(effectsRackInfoValue.Regularity, effectsRackInfoValue.Regular);
            }
            else
            {
                ExitTemplate();
            }

            if (IsOn && InsertContentRegularity == AssignerRegularity.InsertRackSlotE)
            {
                outRegister?.Invoke(this, value);
            }
        }

        /// <summary>
        /// Mixer with index -1 is the state shared by the constructor and both reset paths; neither
        /// event fires in it.
        /// </summary>
        public void ExitTemplate()
        {
            InsertContentRegularity = AssignerRegularity.Mixer;
            InsertContentRegular = -1;
        }

        public void UnregisterConfig(AssignerRegularity type, int index)
        {
            InsertContentRegular = index;

            InsertContentRegularity = type;
        }

        public void ListEmulator(AssignerRegularity type, int index)
        {
            // Example: an override of "B" with a path type that has one insert fails
            // HasTwoInserts, so the content control is assigned NoFunction.
            if (type == AssignerRegularity.Mixer ||
                !PathRegularityConfig.HasOneOrMoreInserts(type) ||
                (_identifierOverride == "B" && !PathRegularityConfig.HasTwoInserts(type))) // this feature is only available as inserts B where there are two inserts
            {
                Assigner.TheAssigner.Assign(ContentControl, Assigner.TheAssigner.NoFunction);
                return;
            }

            // note _identifierOverride is either nothing or "B"
            Assigner.TheAssigner.AssignByName(ContentControl, "InsertRackSlot" + _identifierOverride, type, index, 0, AssignerFunctionLocation.ControlSurface);
        }

        #endregion // Public Methods
    }
}
