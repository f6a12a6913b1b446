/*
 * Keeps the most recent subnet clash state for display. HandleDisplay reacts only to
 * SubnetValidationValueEventArgs: it stores them, copies the clash flag and error text into
 * privately set properties, and then raises change notifications for both. Any other event args
 * type is ignored, so the previous values stay in place.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    public class SubnetValidationInfoViewModel : AssignerControlViewModel
    {
        private string subnetClashErrorStr;
        private bool subnetIsClashing;
        private SubnetValidationValueEventArgs lastReceivedArgs ;

        public SubnetValidationInfoViewModel()
        {
        }

        public string SubnetClashErrorStr
        {
            get { return subnetClashErrorStr; }
            private set { subnetClashErrorStr = value; }
        }

        public bool SubnetIsClashing
        {
            get { return subnetIsClashing; }
            private set { subnetIsClashing = value; }
        }

        protected SubnetValidationValueEventArgs LastReceivedArgs
        {
            get { return lastReceivedArgs; }
            set { lastReceivedArgs = value; }
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            var newArgs = e as SubnetValidationValueEventArgs;
            if (newArgs != null)
            {
                LastReceivedArgs = newArgs;

                SubnetIsClashing = newArgs.SubnetIsClashing;
                SubnetClashErrorStr = newArgs.SubnetClashErrorStr;

                // Notifications are raised only after both values are assigned, so a listener
                // reading either property sees a matching flag and message.
                OnPropertyChanged(nameof(SubnetClashErrorStr));
                OnPropertyChanged(nameof(SubnetIsClashing));
            }
        }
    }
}
