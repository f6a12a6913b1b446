using System;
using System.Windows.Input;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework
{
    /// <summary>
    /// Base class for view-models connected to a single property, e.g. a single, specific button, or setting.
    /// </summary>
    /// <typeparam name="TValue">The type of value that the View-model handles.</typeparam>
    public abstract class PropertyViewModel<TValue> : ServerStateViewModel
    {
        private Action<TValue> m_requestSetValue;
        private Func<TValue> m_getDefaultValue;

        private TValue m_value;
        private ICommand m_setToDefault;
        private string m_legend;
        private string m_longLegend;

        /// <summary>
        /// The constructor of the base class, sets up all commands and properties that the subclasses initially use.
        /// </summary>
        protected PropertyViewModel()
        {
            SetToDefault = CommandHelper.DoNothingCommand;
            // This sets the starting input validity to InputInvalid (show only), because no setter exists yet.
            RefreshProperties();
        }

        /// <summary>
        /// The callback used to make a change to the property 'value' - in fact, this is what makes any 'sending' 
        /// actually happen - typically a call to the BindingData-object of the model. Subclasses will setup this themselves.
        /// The local input validity will be set to InputValid if this is provided.
        /// </summary>
        public Action<TValue> RequestSetValue
        {
            get { return m_requestSetValue; }
            set
            {
                if(m_requestSetValue != value)
                {
                    m_requestSetValue = value;
                    // Changing the setter recomputes input validity, so assigning null makes the
                    // view-model show-only.
                    RefreshProperties();
                }
            }
        }

        /// <summary>
        /// A callback function that returns the default value which this view-model is to revert to when calling SetToDefault command.
        /// If this not provided, SetToDefault is set to DoNothingCommand.
        /// </summary>
        public Func<TValue> GetDefaultValue
        {
            get { return m_getDefaultValue; }
            set
            {
                if(m_getDefaultValue != value)
                {
                    m_getDefaultValue = value;
                    RefreshProperties();
                }
            }
        }

        /// <summary>
        /// The current value of the property, at this point in time, stored in the view-model. This is not nessesarily the most up to date value from the server --
        /// Read the 'value' property and listen to 'value_changed' to ensure that your correct information is updated.
        /// </summary>
        public virtual TValue Value
        {
            get { return m_value; }
            set
            {
                // The setter is copied to a local first, so it cannot change to null between the
                // check and the call.
                Action<TValue> newValueSetter = RequestSetValue;
                //only set if we are writable, so that internal set-requests doesn't trigger data-bindings
                if(newValueSetter != null && InputValidity == InputValidity.InputValid)
                {
                    // The stored value is not changed here; it changes only when Display is
                    // called, typically after the request has been applied.
                    newValueSetter(value);
                }
            }
        }

        /// <summary>
        /// Gets the default value which this view-model is to revert to when calling SetToDefault command.
        /// </summary>
        public virtual TValue DefaultValue
        {
            get
            {
                Func<TValue> func = GetDefaultValue;
                // Without a default provider this returns default(TValue), for example 0 for a
                // double or null for a reference type.
                return func == null ? default(TValue) : func();
            }
        }

        /// <summary>
        /// An 'ICommand' that should set the property in the model to the default value. The commmand will not execute if model is not writable.
        /// E.g. this is mapped to the CE button in applicable models.
        /// </summary>
        public ICommand SetToDefault
        {
            get { return m_setToDefault; }
            protected set
            {
                if(value != m_setToDefault)
                {
                    m_setToDefault = value;
                    OnPropertyChanged("SetToDefault");
                }
            }
        }

        /// <summary>
        /// The label that this property should be denoted with, e.g. "NAV". Any formatting (e.g. lowercase or uppercase) is done is this string.
        /// </summary>
        public string Legend
        {
            get { return m_legend; }
            set { m_legend = value; }
        }

        /// <summary>
        /// A "longer" label for this property, if there is more place to put this... E.g. in the status bar buttons. Should be formatted properly.
        /// </summary>
        public string LongLegend
        {
            get { return m_longLegend; }
            set { m_longLegend = value; }
        }

        /// <summary>
        /// This needs to be called after either GetDefault or SetValue has been reset. Internal use only. Constructors "should" call this.
        /// </summary>
        protected virtual void RefreshProperties()
        {
            // Input is writable only while a setter exists; Value and SetToDefault both depend on
            // this.
            LocalInputValidity = (RequestSetValue != null ? InputValidity.InputValid : InputValidity.InputInvalid);
            Func<TValue> getDefault = GetDefaultValue;
            if(getDefault == null)
                SetToDefault = CommandHelper.DoNothingCommand;
            else
            {
                // The default provider is captured now, so this command keeps using that provider
                // even if GetDefaultValue is later replaced, until RefreshProperties runs again.
                SetToDefault = new AttachedCommandBehavior.SimpleCommand
                {
                    CanExecuteDelegate = parameter => (InputValidity == InputValidity.InputValid),
                    ExecuteDelegate = parameter => Value = getDefault()
                };
            }
        }

        /// <summary>
        /// Used to update the value - set a new value. This might might trigger the <see cref="ValueChanged"/>-event.
        /// </summary>
        /// <param name="value">The new <see cref="Value"/></param>
        /// <returns>Whether the value was changed, or if it was already set at the time that this was called.</returns>
        public virtual bool Display(TValue value)
        {
            //only resync if it is has changed, since this in turn will trigger event...
            if(!Equals(m_value, value))
            {
                m_value = value;
                // ValueChanged is raised before the Value property notification.
                OnValueChanged();
                OnPropertyChanged("Value");
                return true;
            }

            // This returns false when the value was already set.
            return false;
        }

        /// <summary>
        /// Event that is raised after the value was changed through a call <see cref="Display"/>. Still, the change must have been an actually 'change',
        /// that is, if someone tried to set the value to 6 through <see cref="Display"/> when it already was 6, the event is not raised.
        /// This event is not raised when the value is updated locally via <see cref="Value"/>, only upon being syncronized with the server.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// This raises the <see cref="ValueChanged"/> event, and if overriden in a subclass it is possible 
        /// to add additional functionallity, that is run after the event is raised.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            EventHandler valueChanged = ValueChanged;
            if(valueChanged != null)
                valueChanged(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    // Clearing the setter sets the input validity to Show before the commands and
                    // handlers are released.
                    RequestSetValue = null;
                    GetDefaultValue = null;
                    SetToDefault = null;

                    ValueChanged = null;
                }
            }
            finally
            {
                // The base dispose runs even if clearing these members throws.
                base.Dispose(disposing);
            }
        }
    }
}
