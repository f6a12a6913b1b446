/*
 * Extends the shared event destination settings with one integer routing id. The id raises a
 * property change only when its value changes. The class accepts only its own value event args
 * type and copies the id from those args after the base class has applied its part.
 */
using PRIRORA.NetworkTypes.Events;

namespace PRIRORA.ViewModel.Events
{
    public class UserKeyTallyEventDestinationSettings : EventDestinationSettings
    {
        public UserKeyTallyEventDestinationSettings()
        {

        }

        private int _mcoTargetEventRoutingId;

        public int TargetEventRoutingId
        {
            set
            {
                // Notifies only on a real change, so setting the same id again raises no
                // PropertyChanged.
                if (value != _mcoTargetEventRoutingId)
                {
                    _mcoTargetEventRoutingId = value;
                    OnPropertyChanged("TargetEventRoutingId");
                }
            }
            get { return _mcoTargetEventRoutingId; }
        }

        public override bool IsCompatibleWithEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            if (eventArgs is UserKeyTallyEventDestinationSettingsValueEventArgs)
                return true;

            return false;
        }

        public override void UpdateFromEventArgs(EventModuleSettingsValueEventArgs eventArgs)
        {
            base.UpdateFromEventArgs(eventArgs);

            UserKeyTallyEventDestinationSettingsValueEventArgs ukteArgs = eventArgs as UserKeyTallyEventDestinationSettingsValueEventArgs;
            // Args of any other type leave the id unchanged.
            if (ukteArgs != null)
            {
                this.TargetEventRoutingId = ukteArgs.TargetEventRoutingId;
            }
        }
    }
}
