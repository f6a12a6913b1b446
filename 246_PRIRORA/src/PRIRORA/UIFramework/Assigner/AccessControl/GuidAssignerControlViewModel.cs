/*
 * Holds a single Guid for binding and exchanges it with an assignable control through messages.
 * RequestSetValue sends a GuidEventArgs only when EventAssignerControl is set. HandleDisplay
 * copies the Guid from an incoming GuidEventArgs into GuidValue and ignores any other argument
 * type. Here the property change notification is raised before GuidValueChanged.
 */
using System;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.AssignerLib;

namespace PRIRORA.UIFramework.Assigner.AccessControl
{
    public class GuidAssignerControlViewModel : AssignerControlViewModel
    {
        private Guid _value;

        public Guid GuidValue
        {
            get { return _value; }
            set
            {
                // Guids compare by value, and the field starts as Guid.Empty, so a first
                // assignment of Guid.Empty raises neither notification.
                if (value.Equals(_value))
                {
                    return;
                }
                _value = value;
                OnPropertyChanged("GuidValue");
                OnGuidValueChanged();
            }
        }

        protected virtual void OnGuidValueChanged()
        {
            var handler = GuidValueChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler GuidValueChanged;

        public void RequestSetValue(Guid newGuidValue)
        {
            // With no control attached, the new value is not sent, and no error is reported.
            if (EventAssignerControl == null)
            {
                return;
            }
            ((AssignableControl)EventAssignerControl).Send(new GuidEventArgs(newGuidValue));
        }

        protected override void HandleDisplay(NetworkTypes.ValueEventArgs e)
        {
            var guidEventArgs = e as GuidEventArgs;
            if (guidEventArgs == null)
            {
                return;
            }
            GuidValue = guidEventArgs.Guid;
        }
        
        protected override void HandlePrepare(NetworkTypes.PrepareEventArgs prepareEventArgs)
        {
        }
    }
}
