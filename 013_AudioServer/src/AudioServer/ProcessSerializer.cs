/*
 * A bool switch function stored in snapshots of its settings block's AutoSection. Its effective
 * value, DeployForm, holds only while the stored value is true and the block's PathLive system is
 * live. Every hardware update raises fontEnabled, which DialogProvider uses to reapply input-route
 * inhibit. PublishActivator forces such an update when StubSite reports a system change.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A PathLive is a glorified InputRouteInhibit function. It is only active while its
    /// setting block is linked to a PathLive system that is live.
    /// </summary>
    class ProcessSerializer : BoolGenericFunction, ViewTable
    {
        protected readonly StubSite currentContainer;

        public event EventHandler fontEnabled;

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcessSerializer(string name, AssignerRegularity regularity, int regularityInstance, int index, string[] labels,
            BoolValueEventArgs defaultValue, StubSite settingsBlock)
            : base(defaultValue, false)
        {
            currentContainer = settingsBlock;

            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regularityInstance, 
                        index, labels, this),
                    new SnapshotStorageGenericStorage(this, settingsBlock.AutoSection),
                    new NoGenericGrouping(this));
        }

        private void OnValueChanged()
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list.
            var handler = fontEnabled;
            handler?.Invoke(this, EventArgs.Empty);
        }

        #region Overrides
        
        public virtual bool DeployForm =>  CurrentBoolValue.BoolValue && currentContainer.QuoteActivity;

        void ViewTable.PublishActivator()
        {
            RefreshHardware();
        }

        protected override void UpdateHardware()
        {
            OnValueChanged();
        } 
        #endregion
    }
}
