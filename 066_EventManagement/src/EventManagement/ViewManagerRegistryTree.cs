/*
 * Assigner function for event management that starts with a true boolean value, inputs and outputs
 * off, and three legend names built from its Regular value. Every input is passed unchanged to
 * subscribers of the previousNames event. That event's delegate field is updated by
 * compare-exchange.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace EventManagement
{
    public class ViewManagerRegistryTree : AssignerFunction
    {
        #region Constructors

        public ViewManagerRegistryTree(string name, AssignerRegularity regularity, int groupIndex, int functionIndex)
            : base(name, regularity, groupIndex, functionIndex, DisplayAs.EvtManage, BoolValueEventArgs.True, InputValidity.Off, OutputValidity.Off)
        {
            // Called after the base constructor has run, so Regular is already set; because the
            // method is public, it can be called again to rebuild the names.
            TogglePackageAndTestStream();
        }

        public void TogglePackageAndTestStream()
        {
            // The three names share the Regular suffix and differ only in prefix; ReplaceLegends
            // receives them in this order.
            string[] modeNames = new string[3];
            modeNames[0] = "Evt" + Regular;
            modeNames[1] = "Event " + Regular;
            modeNames[2] = "Trigger Event " + Regular;

            ReplaceLegends(modeNames);
        }

        #endregion

        #region Overrides of Assigner

        /// <summary>
        /// No filtering: null inputs are forwarded too.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            OnValueReceived(e);
        }

        #endregion

        /// <summary>
        /// Retries the compare-exchange until no other thread changed valueReceived between the
        /// read and the swap, so concurrent adds and removes are not lost.
        /// </summary>
        public event EventHandler previousNames
        {
            add
            {
                EventHandler wasRegistered;
                EventHandler eventHandler = this.valueReceived;
                do
                {
                    wasRegistered = eventHandler;
                    EventHandler combined = (EventHandler)Delegate.Combine(wasRegistered, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.valueReceived, combined, wasRegistered);
                }
                while (eventHandler != wasRegistered);
            }

            remove
            {
                EventHandler wasRegistered;
                EventHandler eventHandler = this.valueReceived;
                do
                {
                    wasRegistered = eventHandler;
                    EventHandler removed = (EventHandler)Delegate.Remove(wasRegistered, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref this.valueReceived, removed, wasRegistered);
                }
                while (eventHandler != wasRegistered);
            }
        }

        /// <summary>
        /// Reads the delegate once, so a concurrent remove cannot clear it between the check and
        /// the call; the received value is passed on as the event args.
        /// </summary>
        private void OnValueReceived(ValueEventArgs value)
        {
            EventHandler eventHandler = this.valueReceived;
            eventHandler?.Invoke(this, value);
        }

        private EventHandler valueReceived;
    }
}
