/*
 * Tracks one insert select switch and the effects rack slot that the insert currently holds. It
 * raises an event when the switch lights while holding a PerRackSlot content, or when that content
 * changes while the switch is lit. The switch control is assigned by name once, in the
 * constructor. The content control is assigned later by AssignPath for each selected path: either
 * to the insert rack slot function or to NoFunction when the path cannot carry this insert.
 * Content display events store the slot's regularity and regular. Prepare events with any validity
 * other than OutputInvalid clear that content.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using System;

namespace FrontPanel.Shared
{
    internal class SelectInsertTracker
    {
        /// <summary>
        /// Follows the LED display of the select insert switch, and only its DisplayChanged handler
        /// changes IsOn.
        /// </summary>
        private readonly AutoEventAssignerControl switchControl;

        /// <summary>
        /// Not assigned in the constructor; AssignPath points it at a path's insert rack slot, and
        /// its display events feed the stored insert content.
        /// </summary>
        private readonly AutoEventAssignerControl contentControl;

        private bool isOn;

        /// <summary>
        /// Is NotSet, with InsertContentRegular set to -1, whenever no content is known; both
        /// events fire only when this is PerRackSlot.
        /// </summary>
        private AssignerRegularity insertContentRegularity;

        private int insertContentRegular;

        /// <summary>
        /// Appended to the switch and rack slot function names; the value "B" also makes AssignPath
        /// require a path with two inserts.
        /// </summary>
        private readonly string insertSuffix;

        public AssignerRegularity InsertContentRegularity
        {
            get
            {
                return insertContentRegularity;
            }
            private set
            {
                insertContentRegularity = value;
            }
        }

        public int InsertContentRegular
        {
            get
            {
                return insertContentRegular;
            }
            private set
            {
                insertContentRegular = value;
            }
        }

        /// <summary>
        /// The handler receives the switch's LED event args, not the content.
        /// </summary>
        public event EventHandler<ValueEventArgs> SwitchedOnWithFxContent;

        /// <summary>
        /// The handler receives the content display event args.
        /// </summary>
        public event EventHandler<ValueEventArgs> ContentChangedWhileOn;

        /// <summary>
        /// With the default empty suffix the switch is assigned to "Bay.SelectInsert" and the
        /// content to "InsertRackSlot".
        /// </summary>
        public SelectInsertTracker(string suffix = "")
        {
            IsOn = false;
            ClearInsertContent();
            // Must be set before the AssignByName call below, which formats the suffix into the
            // function name.
            insertSuffix = suffix;
            this.switchControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            contentControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            SwitchControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnSwitchDisplayChanged);
            ContentControl.PrepareChanged += new EventHandler<PrepareEventArgs>(OnContentPrepareChanged);
            ContentControl.DisplayChanged += new EventHandler<ValueEventArgs>(OnContentDisplayChanged);
            Assigner.TheAssigner.AssignByName(SwitchControl, string.Format("Bay.SelectInsert{0}", insertSuffix), AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }

        public AutoEventAssignerControl SwitchControl
        {
            get
            {
                return switchControl;
            }
        }

        public AutoEventAssignerControl ContentControl
        {
            get
            {
                return contentControl;
            }
        }

        public bool IsOn
        {
            get
            {
                return isOn;
            }
            private set
            {
                isOn = value;
            }
        }

        public void OnSwitchDisplayChanged(object sender, ValueEventArgs e)
        {
            // Events whose args are not LED args are ignored, so IsOn keeps its last value.
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs != null)
            {
                // Any LED status other than On counts as off.
                IsOn = ledValueEventArgs.LedStatus == LedStatus.On;
                // Turning off, or turning on while the content is not a rack slot, raises nothing.
                if (IsOn && InsertContentRegularity == AssignerRegularity.PerRackSlot)
                {
                    this.SwitchedOnWithFxContent?.Invoke(this, e);
                }
            }
        }

        public void OnContentPrepareChanged(object sender, PrepareEventArgs e)
        {
            if (e.OutputValid != OutputValidity.OutputInvalid)
            {
                ClearInsertContent();
            }
        }

        public void OnContentDisplayChanged(object sender, ValueEventArgs e)
        {
            // Any display value that is not rack slot args resets the content to NotSet and -1.
            EffectsRackSlotIdValueEventArgs effectsRackSlotIdValueEventArgs = e as EffectsRackSlotIdValueEventArgs;
            if (effectsRackSlotIdValueEventArgs != null)
            {
                SetInsertContent(effectsRackSlotIdValueEventArgs.Regularity, effectsRackSlotIdValueEventArgs.Regular);
            }
            else
            {
                ClearInsertContent();
            }
            // Tested after the store, so changing to content that is not PerRackSlot raises
            // nothing, even while the switch is on.
            if (IsOn && InsertContentRegularity == AssignerRegularity.PerRackSlot)
            {
                this.ContentChangedWhileOn?.Invoke(this, e);
            }
        }

        public void ClearInsertContent()
        {
            InsertContentRegularity = AssignerRegularity.NotSet;
            InsertContentRegular = -1;
        }

        public void SetInsertContent(AssignerRegularity regularity, int regular)
        {
            InsertContentRegular = regular;
            InsertContentRegularity = regularity;
        }

        public void AssignPath(AssignerRegularity regularity, int regular)
        {
            // Example: suffix "B" with a path whose regularity has one insert gets NoFunction,
            // while suffix "A" on that path gets the rack slot function.
            if (regularity == AssignerRegularity.NotSet || !PathRegularityConfig.HasOneOrMoreInserts(regularity) || (insertSuffix == "B" && !PathRegularityConfig.HasTwoInserts(regularity)))
            {
                Assigner.TheAssigner.Assign(ContentControl, Assigner.TheAssigner.NoFunction);
            }
            else
            {
                // Forms "InsertRackSlotA" or "InsertRackSlotB" at the given path regularity and
                // regular, resolved on the audio server.
                Assigner.TheAssigner.AssignByName(ContentControl, string.Format("InsertRackSlot{0}", insertSuffix), regularity, regular, 0, AssignerFunctionLocation.AudioServer);
            }
        }
    }
}
