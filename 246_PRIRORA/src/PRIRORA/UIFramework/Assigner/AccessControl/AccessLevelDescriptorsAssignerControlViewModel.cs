/*
 * Holds a collection of access level descriptors for binding and exchanges it with an assignable
 * control through messages. RequestCurrentValue and RequestSetValue each send a message only when
 * EventAssignerControl is set. Replies come back through HandleDisplay, which assigns Value. The
 * Value setter raises AccessLevelDescriptorsValueChanged first and then the property change
 * notification.
 */
using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.AssignerLib;

namespace PRIRORA.UIFramework.Assigner.AccessControl
{
    public class AccessLevelDescriptorsAssignerControlViewModel : AssignerControlViewModel
    {
        private ObservableCollection<AccessLevelDescriptor> _value;

        public ObservableCollection<AccessLevelDescriptor> Value
        {
            get { return _value; }
            set
            {
                // For ObservableCollection this is a reference comparison, so assigning the same
                // instance after editing its items raises nothing, and null replacing null is also
                // skipped.
                if (object.Equals(value, _value))
                {
                    return;
                }
                _value = value;
                OnAccessLevelDescriptorsValueChanged();                
                OnPropertyChanged("Value");
            }
        }

        protected virtual void OnAccessLevelDescriptorsValueChanged()
        {
            // The handler is copied to a local so that a subscriber leaving between the null check
            // and the call cannot cause a null invocation.
            var handler = AccessLevelDescriptorsValueChanged;
            if (handler != null) handler(this, System.EventArgs.Empty);
        }

        public event System.EventHandler AccessLevelDescriptorsValueChanged;

        public void RequestCurrentValue()
        {
            // Without a control the request is dropped silently, and no reply will update Value.
            if (EventAssignerControl == null)
            {
                return;
            }
            ((AssignableControl)EventAssignerControl).Send(new GetCurrentAccessLevelDescriptorsEventArgs());
        }

        public void RequestSetValue(ObservableCollection<AccessLevelDescriptor> newAccessLevelDescriptorsValue)
        {
            if (EventAssignerControl == null)
            {
                return;
            }
            ((AssignableControl)EventAssignerControl).Send(new AccessLevelDescriptorsEventArgs(newAccessLevelDescriptorsValue));
        }

        protected override void HandleDisplay(NetworkTypes.ValueEventArgs e)
        {
            var msg = e as AccessLevelDescriptorsEventArgs;
            // A message of any other argument type is ignored and leaves Value unchanged.
            if (msg == null)
            {
                return;
            }
            Value = msg.AccessLevels;
        }
        
        /// <summary>
        /// Prepare messages need no handling for this value.
        /// </summary>
        protected override void HandlePrepare(NetworkTypes.PrepareEventArgs prepareEventArgs)
        {
        }
    }
}
