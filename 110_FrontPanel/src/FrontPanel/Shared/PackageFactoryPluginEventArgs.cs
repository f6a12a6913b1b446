/*
 * Tracks whether a bay select-insert switch is lit and which insert content a second control
 * currently points at. It raises one event when the switch LED turns on and another when the
 * content changes, in both cases only while IsOn is true and the content regularity is Data. The
 * constructor wires both AutoEventAssignerControls to the handlers and binds the switch control to
 * "Bay.SelectInsert". InsertEditor sets the content control's assignment later.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class PackageFactoryPluginEventArgs
    {
        #region Constructors
        /// <summary>
        /// The suffix selects the insert instance. "" is the first; "B" also requires the path to
        /// have two inserts in InsertEditor.
        /// </summary>
        public PackageFactoryPluginEventArgs(string instanceIdSuffix = "")
        {
            IsOn = false;
            // Only resets the content reference to Dry and -1, so it is safe to call before the
            // controls exist.
            UpdateReference();

            this.instanceIdSuffix = instanceIdSuffix;
            switchControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.TapTempo, 0, 0);
            contentControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.TapTempo, 0, 0);

            // LED changes on the switch update IsOn. Prepare changes and display values on the
            // content control update the stored reference.
            SwitchControl.DisplayChanged += DeployFunction;
            ContentControl.PrepareChanged += ListDeployment;
            ContentControl.DisplayChanged += TestNode;

            Assigner.TheAssigner.AssignByName(SwitchControl, "Bay.SelectInsert", AssignerRegularity.Bay, 0, 0, AssignerFunctionLocation.CusRegular);
        }
        #endregion Constructors

        #region Properties

        public AutoEventAssignerControl SwitchControl => switchControl;
        public AutoEventAssignerControl ContentControl => contentControl;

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

        #endregion Properties

        #region Events

        /// <summary>
        /// Raised only when the switch is on and the content regularity is Data, and with the
        /// triggering value passed on.
        /// </summary>
        public event EventHandler<ValueEventArgs> generatorCollection;
        public event EventHandler<ValueEventArgs> optionsDisposed;

        #endregion Events

        #region Public Methods

        /// <summary>
        /// Values that are not LED values are ignored and leave IsOn unchanged. Only LedStatus.On
        /// counts as on; every other status turns IsOn off.
        /// </summary>
        public void DeployFunction(object sender, ValueEventArgs e)
        {
            if (e is LedValueEventArgs ledArgs)
            {
                IsOn = ledArgs.LedStatus == LedStatus.On;

                if (IsOn && InsertContentRegularity == AssignerRegularity.Data)
                {
                    generatorCollection?.Invoke(this, e);
                }
            }
        }

        /// <summary>
        /// Any output validity other than Static clears the reference back to Dry and -1.
        /// </summary>
        public void ListDeployment(object sender, PrepareEventArgs e)
        {
            if (e.OutputValid != OutputValidity.Static)
            {
                UpdateReference();
            }
        }

        /// <summary>
        /// A slot-id value copies its regularity and regular index. Any other value resets to Dry,
        /// so the check below fails and optionsDisposed is not raised for it.
        /// </summary>
        public void TestNode(object sender, ValueEventArgs e)
        {
            if (e is EffectsRackSlotIdValueEventArgs slotArgs)
            {
                CopyOptions(slotArgs.Regularity, slotArgs.Regular);
            }
            else
            {
                UpdateReference();
            }

            if (IsOn && InsertContentRegularity == AssignerRegularity.Data)
            {
                optionsDisposed?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Dry with a regular index of -1 marks "no insert content".
        /// </summary>
        public void UpdateReference()
        {
            InsertContentRegularity = AssignerRegularity.Dry;
            InsertContentRegular = -1;
        }

        public void CopyOptions(AssignerRegularity regularity, int regular)
        {
            InsertContentRegular = regular;
            InsertContentRegularity = regularity;
        }

        /// <summary>
        /// The content control is unassigned for Dry, for a regularity with no inserts, or for
        /// suffix "B" when the path lacks a second insert. Otherwise it is bound by name: suffix ""
        /// gives "InsertRackSlot" and suffix "B" gives "InsertRackSlotB".
        /// </summary>
        public void InsertEditor(AssignerRegularity regularity, int regular)
        {
            if (regularity == AssignerRegularity.Dry || !PathRegularityConfig.HasOneOrMoreInserts(regularity) || (instanceIdSuffix == "B" && !(PathRegularityConfig.HasTwoInserts(regularity))))
            {
                Assigner.TheAssigner.Assign(ContentControl, Assigner.TheAssigner.NoFunction);
                return;
            }

            Assigner.TheAssigner.AssignByName(ContentControl, $"InsertRackSlot{instanceIdSuffix}", regularity, regular, 0, AssignerFunctionLocation.CustomXmlRegular);
        }

        #endregion Public Methods

        #region Fields

        private readonly AutoEventAssignerControl switchControl;
        private readonly AutoEventAssignerControl contentControl;
        private bool isOn;
        private AssignerRegularity insertContentRegularity;
        private int insertContentRegular;
        private readonly string instanceIdSuffix;

        #endregion Fields
    }
}
