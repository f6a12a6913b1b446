/*
 * A switch-style function that copies a recalled brightness value into a store function when
 * pressed. A hidden recall control, assigned to the recall function, records every value it is
 * shown in the owner's m_recalledValue. A hidden store control, assigned to the store function,
 * sends that value on each press. After a press, listeners on ReportStoreEvent get the report text
 * if one was given. ReAssignFunctions can point both controls at other functions later.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class StoreRecallDefaultBrightnessAssignerFunction : AssignerFunction
    {
        #region Delegates and Events

        /// <summary>
        /// A public delegate field rather than an event, raised after each store with a
        /// TextValueEventArgs carrying m_reportStore.
        /// </summary>
        public EventHandler ReportStoreEvent;

        /// <summary>
        /// Last value seen by the recall control; null until one arrives.
        /// </summary>
        private ValueEventArgs m_recalledValue;

        #endregion

        #region Overrides of AssignerFunction

        public StoreRecallDefaultBrightnessAssignerFunction(
            NetworkFunctionId storeFunctionId,
            NetworkFunctionId recallFunctionId,
            string name,
            AssignerRegularity regularity,
            int regular,
            int index,
            string reportStore = null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch)
        {
            // The controls must exist before ReAssignFunctions runs, since it assigns them.
            m_storeControl = new StoreControl(name + "StoreCtrl", regularity, regular, index);
            m_recallControl = new RecallControl(this, name + "RecallCtrl", regularity, regular, index);

            ReAssignFunctions(storeFunctionId, recallFunctionId);
            m_reportStore = reportStore;
        }

        protected override void Input(ValueEventArgs e)
        {
            var switchValue = e as SwitchValueEventArgs;

            // Only a press stores; other switch events and non-switch inputs are ignored.
            if ((switchValue != null) && (switchValue.SwitchValue == SwitchEventType.Press))
            {
                m_storeControl.SendStoredValue(m_recalledValue);

                // Copied to a local so a handler removed between the check and the call cannot
                // cause a null call.
                var reportStoreEventDelegate = ReportStoreEvent;
                // No report is raised when no text was given, even if handlers exist.
                if ((reportStoreEventDelegate != null) && (!String.IsNullOrEmpty(m_reportStore)))
                {
                    reportStoreEventDelegate.Invoke(this, new TextValueEventArgs(m_reportStore));
                }
            }
        }
        #endregion

        #region Public API

        public void ReAssignFunctions(NetworkFunctionId storeFunctionId, NetworkFunctionId recallFunctionId)
        {
            Assigner.TheAssigner.AssignById(m_storeControl, storeFunctionId);
            Assigner.TheAssigner.AssignById(m_recallControl, recallFunctionId);
        }
        #endregion

        #region Nested classes

        private class StoreControl : AssignerControl
        {
            public StoreControl(string name, AssignerRegularity regularity, int regular, int index) : base(name, regularity, regular, index)
            {
            }

            #region Overrides of AssignerControl

            /// <summary>
            /// The store control only sends, so preparing and displaying do nothing.
            /// </summary>
            public override void Prepare(PrepareEventArgs e)
            {
            }

            public override void Display(ValueEventArgs e)
            {
            }

            #endregion

            internal void SendStoredValue(ValueEventArgs value)
            {
                // Before any recalled value has arrived, a press sends nothing.
                if (value != null)
                {
                    Send(value);
                }
            }
        }

        private class RecallControl : AssignerControl
        {
            private readonly StoreRecallDefaultBrightnessAssignerFunction m_owner;

            public RecallControl(
                StoreRecallDefaultBrightnessAssignerFunction owner,
                string name,
                AssignerRegularity regularity,
                int regular,
                int index)
                : base(name, regularity, regular, index)
            {
                m_owner = owner;
            }

            #region Implementation of AssignerControl

            public override void Prepare(PrepareEventArgs e)
            {
            }

            public override void Display(ValueEventArgs e)
            {
                // Overwrites the previous value, so a press stores the latest recall.
                m_owner.m_recalledValue = e;
            }
            #endregion
        }



        #endregion

        #region Fields

        readonly StoreControl m_storeControl;
        readonly RecallControl m_recallControl;
        readonly string m_reportStore;

        #endregion
    }
}
