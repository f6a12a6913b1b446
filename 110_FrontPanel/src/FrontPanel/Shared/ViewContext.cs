/*
 * Implements a store-and-recall rotary function with two controls, "<name>StoreCtrl" and
 * "<name>RecallCtrl". The recall control records every value its assigned function displays into
 * lastLock. A Press input sends the last recorded value out through the store control, and then
 * raises logInstance carrying the optional text. CloseQueue assigns both controls to their network
 * functions; the constructor calls it once, and it can be called again to reassign them.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class ViewContext : AssignerFunction
    {
        /// <summary>
        /// Public delegate field raised after a store, only when a non-empty text was given to the
        /// constructor.
        /// </summary>
        public EventHandler logInstance;

        private readonly ReferenceInfo dataHeader;
        private readonly StubQueue rootLog;
        private readonly string windowAvailable;
        /// <summary>
        /// Latest value shown by the recall target; it stays null until the first display, and
        /// while null a press stores nothing.
        /// </summary>
        private ValueEventArgs lastLock;

        public ViewContext(NetworkFunctionId nextPropStore, NetworkFunctionId syncObjectCache,
            string activeManager, AssignerRegularity wrapperDisposed, int firstName, int filterInitialized,
            string timerInstance = null)
            : base(activeManager, wrapperDisposed,
                firstName, filterInitialized,
                DisplayAs.RotaryAbsolute,
                null,
                InputValidity.Enabled, OutputValidity.Enabled, DisplayUnits.Leds,
                LedColourType.Lamp, true)
        {
            // Both controls must exist before CloseQueue runs, since it assigns them.
            dataHeader = new ReferenceInfo(activeManager + "StoreCtrl", wrapperDisposed, firstName, filterInitialized);
            rootLog = new StubQueue(this, activeManager + "RecallCtrl",
                wrapperDisposed, firstName, filterInitialized);
            CloseQueue(nextPropStore, syncObjectCache);
            windowAvailable = timerInstance;
        }

        #region Assigner Function Overrides

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
            // Only Press triggers a store; other switch events and other value types do nothing.
            if (switchValue != null && switchValue.SwitchValue == SwitchEventType.Press)
            {
                // Sends the recalled value through the store control; with no value recorded yet,
                // nothing is sent but the event below can still fire.
                dataHeader.SearchControl(lastLock);
                var handlerCopy = logInstance;
                if (handlerCopy != null && !string.IsNullOrEmpty(windowAvailable))
                {
                    // The constructor's text is delivered wrapped in TextValueEventArgs, which the
                    // handler receives as plain EventArgs.
                    handlerCopy(this, new TextValueEventArgs(windowAvailable));
                }
            }
        }
        #endregion

        /// <summary>
        /// Set up store and recall controls
        /// </summary>
        public void CloseQueue( NetworkFunctionId nextPropStore, NetworkFunctionId syncObjectCache )
        {
            // Each control is assigned at the location carried by its own id.
            Assigner.TheAssigner.AssignById(dataHeader, nextPropStore, nextPropStore.Location);
            Assigner.TheAssigner.AssignById(rootLog, syncObjectCache, syncObjectCache.Location);
        }

        #region Assigner Function Controls

        /// <summary>
        /// Outgoing control; it ignores prepare and display data and only sends values passed to
        /// SearchControl.
        /// </summary>
        private class ReferenceInfo : AssignerControl
        {
            public ReferenceInfo(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
                int wrapperDisposed)
                : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed)
            {

            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Not used
            }

            public override void Display(ValueEventArgs e)
            {
                // Not used
            }


            internal void SearchControl(ValueEventArgs nextPropStore)
            {
                // Null values are skipped, so nothing is sent before anything has been recorded.
                if (nextPropStore != null)
                {
                    // finally send value
                    Send(nextPropStore);
                }
            }
        }

        /// <summary>
        /// Incoming control whose only job is to copy each displayed value into the owner's
        /// lastLock.
        /// </summary>
        private class StubQueue : AssignerControl
        {
            private readonly ViewContext keywordsPosition;

            public StubQueue(ViewContext nextPropStore, string syncObjectCache, AssignerRegularity activeManager,
                int wrapperDisposed, int firstName) : base(syncObjectCache, activeManager, wrapperDisposed, firstName)
            {
                keywordsPosition = nextPropStore;
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Not used
            }

            public override void Display(ValueEventArgs e)
            {
                // Save value to recall
                keywordsPosition.lastLock = e;
            }
        }

        #endregion
    }
}
