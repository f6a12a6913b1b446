using System;
using System.ComponentModel;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// An encapsulation of whether the Dante Devices should currently hide their (dsp) values.
    /// Represents a link to persistent data (configuration, etc)
    /// </summary>
    public class DanteDevicesHideValueSetting : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            // Copying the delegate first keeps a handler removed on another thread from causing a
            // null call.
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public DanteDevicesHideValueSetting(Boolean value)
        {
            // With false the setter sees no change and raises nothing; with true it raises once
            // during construction, before anyone can subscribe.
            Value = value;
        }

        public Boolean Value
        {
            get { return _value; }
            set
            {
                // Setting the same value raises no notification.
                if (value == _value)
                    return;
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
        private Boolean _value;
    }
}
