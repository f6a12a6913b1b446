using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Tracks the insert-rack slot selected for one rack and routes the content control to the
    /// matching slot function. The switch control is assigned by the name "Bay.SelectInsert"
    /// followed by the rack abbreviation.
    /// </summary>
    internal class DeploymentFactoryOutlineAttribute
    {
        #region Fields
        /// <summary>
        /// Object that sends switch
        /// </summary>
        private readonly AutoEventAssignerControl mSwitchControl;
        /// <summary>
        /// Object that sends values
        /// </summary>
        private readonly AutoEventAssignerControl mContentControl;
        /// <summary>
        /// Is the RackSlotSelect switch on?
        /// </summary>
        private bool m_IsOn;
        /// <summary>
        /// Reg of slot to insert into
        /// </summary>
        private AssignerRegularity m_InsertContentRegularity;
        /// <summary>
        /// Regular of slot to insert into
        /// </summary>
        private int m_InsertContentRegular;
        /// <summary>
        /// Abbreviation of the parent Rack (eg. B2 or B5)
        /// </summary>
        private readonly string m_RackAbbreviation;
        #endregion

        public DeploymentFactoryOutlineAttribute(string abbreviation = "")
        {
            // The selection starts cleared, so the slot regular reads -1 until a slot id arrives.
            IsOn = false;
            SaveAssembly();

            m_RackAbbreviation = abbreviation;

            mSwitchControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.RdrSingleRackWallStripChangeSelect, 0, 0);
            mContentControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.RdrSingleRackWallStripChangeSelect, 0, 0);

            mSwitchControl.DisplayChanged += BuildMethod;
            mContentControl.PrepareChanged += EditTextFile;
            mContentControl.DisplayChanged += DetachDirectory;

            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(mSwitchControl, "Bay.SelectInsert" + abbreviation);
        }

        #region Properties

        public AutoEventAssignerControl SwitchControl
        {
            get { return mSwitchControl; }
        }

        public AutoEventAssignerControl ContentControl
        {
            get { return mContentControl; }
        }

        public bool IsOn
        {
            get { return m_IsOn; }
            private set { m_IsOn = value; }
        }

        public AssignerRegularity InsertContentRegularity
        {
            get { return m_InsertContentRegularity; }
            private set { m_InsertContentRegularity = value; }
        }

        public int InsertContentRegular
        {
            get { return m_InsertContentRegular; }
            private set { m_InsertContentRegular = value; }
        }

        #endregion

        #region Events

        public event EventHandler<ValueEventArgs> LedEventReceived;

        public event EventHandler<ValueEventArgs> ContentEventReceived;

        #endregion



        #region Methods
        /// <summary>
        /// Called whenever we receive new button state information
        /// </summary>
        /// <remarks>We are not concerned with the state of all buttons, just with the 'on' buttons.  And there should only ever be one of those at a time.</remarks>
        /// <param name="sender"><see cref="IAssignerControl"/></param>
        /// <param name="e"><see cref="ValueEventArgs"/></param>
        public void BuildMethod(object sender, ValueEventArgs e)
        {
            if (e is LedValueEventArgs led)
            {
                IsOn = led.LedStatus == LedStatus.On;

                // The lamp event is raised only while the switch is on and the slot regularity is
                // EffectsRackSlotSelectSwitched.
                if (IsOn && InsertContentRegularity == AssignerRegularity.EffectsRackSlotSelectSwitched)
                {
                    LedEventReceived?.Invoke(this, e);
                }
            }
        }

        /// <summary>
        /// This is important whenever we send a message out, allow our code to dictate what & how it gets routed
        /// </summary>
        public void EditTextFile(object sender, PrepareEventArgs e)
        {
            // Any prepare whose output is not a plain value clears the selection. This keeps a
            // stale slot from being routed.
            if (e.OutputValid != OutputValidity.Value)
            {
                SaveAssembly();
            }
        }

        /// <summary>
        /// Called whenever we receive a new FX/PIN slot selection, ie so we know who to route to & how to do it
        /// </summary>
        /// <param name="sender"><see cref="IAssignerControl"/></param>
        /// <param name="e"><see cref="ValueEventArgs"/></param>
        public void DetachDirectory(object sender, ValueEventArgs e)
        {
            // A value that is not a slot id clears the selection instead of keeping the previous
            // slot.
            if (e is EffectsRackSlotIdValueEventArgs slotId)
            {
                CloseAssistant(slotId.Regularity, slotId.Regular);
            }
            else
            {
                SaveAssembly();
            }

            // If the Insert Control is ON...this should be the last thing that happens as the FX are going to change to reflect the new selected slot!
            if (IsOn && InsertContentRegularity == AssignerRegularity.EffectsRackSlotSelectSwitched)
            {
                ContentEventReceived?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Clears the selected insert slot
        /// </summary>
        public void SaveAssembly()
        {
            // Regularity 0 together with regular -1 is the cleared state. ReduceOptions treats
            // regularity 0 as meaning that no function applies.
            InsertContentRegularity = 0;
            InsertContentRegular = -1;
        }

        /// <summary>
        /// Regular is written before regularity, while the two setters themselves have no side
        /// effects.
        /// </summary>
        public void CloseAssistant(AssignerRegularity regularity, int regular)
        {
            InsertContentRegular = regular;
            InsertContentRegularity = regularity;
        }
       /// <summary>
       /// Assigns the content control to the insert rack slot function of the given path,
       /// or to no function when the path has no suitable inserts.
       /// </summary>
       /// <param name="regularity"></param>
       /// <param name="regular"></param>
        public void ReduceOptions(AssignerRegularity regularity, int regular)
        {
            // If the Insert Control is OFF OR we are switched to a BAY with no FX Racks
            if ((regularity == 0) || (!PathRegularityConfig.HasOneOrMoreInserts(regularity)) || ((m_RackAbbreviation == "B") && (!PathRegularityConfig.HasTwoInserts(regularity))))
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Assign(mContentControl, PRIRORA.AssignerLib.Assigner.TheAssigner.NoFunction);
            }
            else
            {
                // This one gets reassigned, depending on the slot that IS selected (TripleSlot or TwinSlot)
                PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(mContentControl, "InsertRackSlot" + m_RackAbbreviation, regularity, regular);
            }
        }
        #endregion //Methods
    }
}
