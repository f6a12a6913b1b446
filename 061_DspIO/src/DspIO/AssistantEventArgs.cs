/*
 * Abstract output-side connection that adds an output slot. It raises timerInstance each time the
 * base UncheckMethod hook runs and formats itself with "[out slot]" in place of the input side's
 * route.
 */
namespace DspIO
{
    using System;

    public abstract class AssistantEventArgs : PaneContext
    {
        public abstract int GenerateDockingPane { get; }
        public abstract int DisableWindow { get; }

        protected AssistantEventArgs(int connectionIndex)
            : base(connectionIndex)
        {
        }

        protected override void UncheckMethod()
        {
            base.UncheckMethod();
            ExitActivator();
        }

        public event EventHandler timerInstance;

        protected virtual void ExitActivator()
        {
            // The handler is copied before the null check, so a handler removed on another thread
            // cannot leave a null delegate to invoke.
            EventHandler timer = timerInstance;
            if (timer != null)
            {
                timer.Invoke(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            var str = string.Format("CoreInput [UID: {0}] ", AttachNode);
            if (!InsertSymbol)
            {
                return str + "[DISCONNECTED]";
            }

            return str + string.Format("[conn idx: {0}] [out slot {1}]", CheckMenuItem, GenerateDockingPane);
        }
    }
}
