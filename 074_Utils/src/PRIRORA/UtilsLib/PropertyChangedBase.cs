/*
 * Base class that raises PropertyChanged for derived classes through OnPropertyChanged, keeping
 * handlers in a private delegate that the event accessors update without locks. VerifyPropertyName
 * checks a name against the object's properties and is compiled into calls only in DEBUG builds.
 */
namespace PRIRORA.UtilsLib {

    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;

    public abstract class PropertyChangedBase : INotifyPropertyChanged {

        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged {
            add {
                // Compare-and-swap loop: build the combined delegate, then store it only if no
                // other thread replaced the field between the read and the exchange; otherwise
                // retry with the newer value.
                PropertyChangedEventHandler handler, x = this.propertyChanged;
                do {
                    handler = x;
                    var y = (PropertyChangedEventHandler)Delegate.Combine(handler, value);
                    x = Interlocked.CompareExchange(ref this.propertyChanged, y, handler);
                }
                while (x != handler);
            }
            remove {
                PropertyChangedEventHandler handler, x = this.propertyChanged;
                do {
                    handler = x;
                    var y = (PropertyChangedEventHandler)Delegate.Remove(handler, value);
                    x = Interlocked.CompareExchange(ref this.propertyChanged, y, handler);
                }
                while (x != handler);
            }
        }

        #endregion

        #region Methods

        protected virtual void OnPropertyChanged(string propertyName) {
            // The local copy guards against a handler being removed on another thread between the
            // null check and the call.
            var eventInstance = this.propertyChanged;
            if (eventInstance != null) {
                eventInstance(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from callers compiled without DEBUG,
        /// and DebuggerStepThrough keeps the debugger from stepping into it.
        /// </summary>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName) {
            // TypeDescriptor finds the name among the object's public properties, including any
            // that a type descriptor adds; a missing name throws only when a derived class makes
            // ThrowOnInvalidPropertyName return true.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null) {
                var  msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName) throw new System.Exception(msg);
            }
        }

        /// <summary>
        /// Defaults to false, so an invalid name is ignored unless a derived class overrides this.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName {
            get {
                return false;
            }
        }

        #endregion

        #region Fields

        private PropertyChangedEventHandler propertyChanged;

        #endregion
    }

}
