/*
 * Tracks one insert selector on the panel, A by default or B when given a suffix, using two
 * automatic controls. One is assigned to the bay's select-insert switch and records whether the
 * insert is on. The other is reassigned by AssignInsertContent to a path's insert rack slot and
 * records which slot fills the insert. The two events fire only when the insert is on and the
 * content is an FX slot.
 */
namespace FrontPanel.Shared
{
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIConfig;

    internal class PackageQueueSymbolSite
    {
        private readonly AutoEventAssignerControl switchControl;
        private readonly AutoEventAssignerControl contentControl;
        /// <summary>
        /// Empty for the first insert; "B" selects the second insert and is also appended to the
        /// assigner function names.
        /// </summary>
        private readonly string insertSuffix;
        private bool isOn;
        private AssignerRegularity insertContentRegularity;
        /// <summary>
        /// Set to -1 whenever the content is cleared, which marks that no slot is known.
        /// </summary>
        private int insertContentRegular;

        public PackageQueueSymbolSite(string insertSuffix = "")
        {
            IsOn = false;
            ClearInsertContent();
            this.insertSuffix = insertSuffix;

            this.switchControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Path, 0, 0);
            this.contentControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Path, 0, 0);

            SwitchControl.DisplayChanged += OnSwitchDisplayChanged;
            ContentControl.PrepareChanged += OnContentPrepareChanged;
            ContentControl.DisplayChanged += OnContentDisplayChanged;

            // Bound to the Logic function in the third location, so the switch follows the
            // bay-wide insert state and not a particular path.
            Assigner.TheAssigner.AssignByName(SwitchControl, "Bay.SelectInsert" + this.insertSuffix, AssignerRegularity.Logic, 0, 0, AssignerFunctionLocation.Third);
        }

        public AutoEventAssignerControl SwitchControl => switchControl;

        public AutoEventAssignerControl ContentControl => contentControl;

        public event EventHandler<ValueEventArgs> FxSlotSwitchedOn;

        public event EventHandler<ValueEventArgs> FxSlotContentChanged;

        public bool IsOn
        {
            get => isOn;
            private set => isOn = value;
        }

        public AssignerRegularity InsertContentRegularity
        {
            get => insertContentRegularity;
            private set => insertContentRegularity = value;
        }

        public int InsertContentRegular
        {
            get => insertContentRegular;
            private set => insertContentRegular = value;
        }

        /// <summary>
        /// Arguments that are not LED values are ignored, so IsOn keeps its last value.
        /// </summary>
        public void OnSwitchDisplayChanged(object sender, ValueEventArgs args)
        {
            if (args is LedValueEventArgs e)
            {
                IsOn = e.LedStatus == LedStatus.On;

                // The event fires only when the switch turns on while FX slot content is already
                // known; turning it off raises nothing.
                if (IsOn && InsertContentRegularity == AssignerRegularity.FXSlot)
                {
                    FxSlotSwitchedOn?.Invoke(this, args);
                }
            }
        }

        public void OnContentPrepareChanged(object sender, PrepareEventArgs args)
        {
            // Any validity other than First means the assigned function no longer gives usable
            // output, so the stored slot is dropped.
            if (args.OutputValid != OutputValidity.First)
            {
                ClearInsertContent();
            }
        }

        /// <summary>
        /// Any display value that is not an effects rack slot ID clears the content, which
        /// suppresses FxSlotContentChanged until a slot ID arrives.
        /// </summary>
        public void OnContentDisplayChanged(object sender, ValueEventArgs args)
        {
            if (args is EffectsRackSlotIdValueEventArgs eff)
            {
                SetInsertContent(eff.Regularity, eff.Regular);
            }
            else
            {
                ClearInsertContent();
            }

            // The check runs after the update, so clearing the content or changing it to a
            // non-FX-slot kind raises nothing.
            if (IsOn && InsertContentRegularity == AssignerRegularity.FXSlot)
            {
                FxSlotContentChanged?.Invoke(this, args);
            }
        }

        public void ClearInsertContent()
        {
            InsertContentRegularity = AssignerRegularity.None;
            InsertContentRegular = -1;
        }

        public void SetInsertContent(AssignerRegularity regularity, int regular)
        {
            InsertContentRegular = regular;
            InsertContentRegularity = regularity;
        }

        /// <summary>
        /// Call this when the path changes. Paths with no inserts, or with only one insert when
        /// this is the B selector, get NoFunction, which leads the content control to clear its
        /// stored slot.
        /// </summary>
        public void AssignInsertContent(AssignerRegularity regularity, int regular)
        {
            if (regularity == AssignerRegularity.None || !PathRegularityConfig.HasOneOrMoreInserts(regularity) || (insertSuffix == "B" && !PathRegularityConfig.HasTwoInserts(regularity)))
            {
                Assigner.TheAssigner.Assign(ContentControl, Assigner.TheAssigner.NoFunction);
            }
            else
            {
                // Uses the First location and sub-regular 0, so a path has a single rack slot
                // function per insert suffix.
                Assigner.TheAssigner.AssignByName(ContentControl, "InsertRackSlot" + insertSuffix, regularity, regular, 0, AssignerFunctionLocation.First);
            }
        }
    }
}
