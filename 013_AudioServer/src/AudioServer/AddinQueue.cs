/*
 * ActivatorStack variant whose active state also requires previousColor.AddNetwork, and which
 * refreshes its hardware when StubSite publishes a PathLive system change through ViewTable.
 */
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class AddinQueue : ActivatorStack, ViewTable
    {
        public AddinQueue(string name, AssignerRegularity regularity, int regularityInstance, int index, string[] labels, BoolValueEventArgs defaultValue, ComponentDesigner settingsBlock)
            : base(name, regularity, regularityInstance, index, labels, defaultValue, settingsBlock)
        {
        }

        #region Overrides

        public override bool DeployForm => base.DeployForm && previousColor.AddNetwork;

        void ViewTable.PublishActivator()
        {
            RefreshHardware();
        }

        #endregion
    }
}
