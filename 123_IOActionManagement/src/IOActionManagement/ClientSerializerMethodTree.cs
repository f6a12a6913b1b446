/*
 * Output action host that accepts only EventOutputActionEventArgs settings, is not routable,
 * exposes no join view and does nothing when applying an action.
 */
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.IOActionManagement;
using PRIRORA.RoutingEngine.IO;



namespace IOActionManagement
{
    class ClientSerializerMethodTree : OutputActionHost
    {
        public ClientSerializerMethodTree()
                       
        {
        }

        public override bool IsRoutable
        {
            get { return false; }
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // Any other settings type, or null, returns false.
            return actionSettings is EventOutputActionEventArgs;
        }

        internal override ITriggerSelriFen JoinView
        {
            get { return null; }
        }

        /// <summary>
        /// Accepted settings cause no output change here.
        /// </summary>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
        }
    }
}
