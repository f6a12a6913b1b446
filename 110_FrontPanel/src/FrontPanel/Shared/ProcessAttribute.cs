/*
 * Provides a button function paired with a private control named after the function plus
 * ".OnCallPress". Input to the function is forwarded through that control, and LED values
 * displayed back to the control set the selected state. A change in that state raises fontEnabled
 * with a BitmapInfo, then shows FastFlash and enables output when on, or drops output to Connected
 * when off. When the state is on, the event carries SplitResource as the action a handler can call
 * to send a press and set output to Connected.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    public class ProcessAttribute : AssignerFunction
    {
        /// <summary>
        /// Public delegate field that receives state-change notifications; it is read once per
        /// notification in SaveConfig.
        /// </summary>
        public EventHandler<BitmapInfo> fontEnabled;

        /// <summary>
        /// Control that carries this function's input out and reports LED state back.
        /// </summary>
        private readonly ActionSerializer queryCollection;
        /// <summary>
        /// Last selected state; used to suppress repeated notifications for the same value.
        /// </summary>
        private bool keywordsLength;
        /// <summary>
        /// Name copied into every BitmapInfo as SetupFunctionName.
        /// </summary>
        private readonly string messageID;

        public ProcessAttribute(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed,
            string firstName)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed,
                DisplayAs.Button, LedValueEventArgs.Off, InputValidity.Enabled,
                OutputValidity.Enabled, DisplayUnits.Leds, LedColourType.Lamp, true)
        {
            // The control shares the function's regularity and indices but uses a name with the
            // ".OnCallPress" suffix.
            queryCollection = new ActionSerializer(this, nextPropStore + ".OnCallPress", syncObjectCache, activeManager, wrapperDisposed);
            messageID = firstName;
        }

        public void SplitResource()
        {
            // This press does not change the stored state directly; the state only changes when an
            // LED value comes back through the control's Display.
            queryCollection.Send(SwitchValueEventArgs.Press);
            SetOutputValidity( OutputValidity.Connected, true);
        }

        #region Assignable Controls

        /// <summary>
        /// Routes LED display values into the owning function's LoadRegistry setter; it ignores
        /// prepare data.
        /// </summary>
        private class ActionSerializer : AssignerControl
        {
            private readonly ProcessAttribute keywordsPosition;

            public ActionSerializer(ProcessAttribute nextPropStore, string syncObjectCache,
                AssignerRegularity activeManager, int wrapperDisposed, int firstName)
                : base(syncObjectCache, activeManager, wrapperDisposed, firstName)
            {
                keywordsPosition = nextPropStore;
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Not applicable
            }

            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs valueEventArgs = e as LedValueEventArgs;
                if (valueEventArgs != null)
                {
                    // Any LED status other than On, including flashing states, counts as not
                    // selected.
                    keywordsPosition.LoadRegistry = valueEventArgs.LedStatus == LedStatus.On;
                }
            }
        }

        /// <summary>
        /// Setter-only property; it acts only on changes of state.
        /// </summary>
        private bool LoadRegistry
        {
            set
            {
                // only if different
                if (keywordsLength != value)
                {
                    // The new state is stored before the event is raised, so a handler that calls
                    // back sees the updated value.
                    keywordsLength = value;
                    // remember state
                    SaveConfig(keywordsLength);
                    // The event fires before the display and validity changes below.
                    if (value)
                    {
                        // They are pressing ON
                        SendToDisplays(LedValueEventArgs.FastFlash);
                        SetOutputValidity( OutputValidity.Enabled, true);
                    }
                    else
                    {
                        // Turning off leaves the displays as they are and only sets output to
                        // Connected.
                        SetOutputValidity( OutputValidity.Connected, true);
                    }
                }
            }
        }

        #endregion

        #region Assigner Function Overrides

        /// <summary>
        /// Handle functions receiving input
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Every input, of any type, is sent on through the control.
            queryCollection.Send(e);
        }

        #endregion

        #region Event Utility Methods

        private void SaveConfig(bool nextPropStore)
        {
            // The delegate is copied once so the null check and the call use the same handler
            // list.
            EventHandler<BitmapInfo> handlerCopy = fontEnabled;

            if (handlerCopy != null)
            {
                BitmapInfo args = new BitmapInfo
                    {
                        SetupState = nextPropStore,
                        SetupFunctionName = messageID,
                        LedSelectOnArgs = LedValueEventArgs.FastFlash,
                        DeassignAction = nextPropStore ? new Action(SplitResource) : null
                    };
                handlerCopy(this, args);
            }
        }

        #endregion

        #region Event Argument Classes

        /// <summary>
        /// Event data built by SaveConfig for each change of selected state.
        /// </summary>
        public class BitmapInfo : EventArgs
        {
            private bool nextPropStore;

            private string syncObjectCache;

            private LedValueEventArgs activeManager;
            private Action wrapperDisposed;

            public BitmapInfo()
            {
            }

            /// <summary>
            /// Gets or sets the is selected state.
            /// </summary>
            public bool SetupState
            {
                get { return nextPropStore; }
                set { nextPropStore = value; }
            }

            /// <summary>
            /// Gets or sets the function name.
            /// </summary>
            public string SetupFunctionName
            {
                get { return syncObjectCache; }
                set { syncObjectCache = value; }
            }

            /// <summary>
            /// Gets or sets the led status for this switch to be selected.
            /// </summary>
            public LedValueEventArgs LedSelectOnArgs
            {
                get { return activeManager; }
                set { activeManager = value; }
            }

            /// <summary>
            /// Gets or sets the disassign action.
            /// </summary>
            public Action DeassignAction
            {
                get { return wrapperDisposed; }
                set { wrapperDisposed = value; }
            }
        }

        #endregion
    }
}
