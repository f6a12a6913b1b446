using System;
using System.ComponentModel;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{

    /// <summary>
    /// Base class for property-change notification, with lock-free subscription.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler PropertyChangedEvent;

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler originalHandler;
                PropertyChangedEventHandler currentHandler = PropertyChangedEvent;
                do
                {
                    originalHandler = currentHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(originalHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref PropertyChangedEvent, newHandler, originalHandler);
                } while (currentHandler != originalHandler);
            }
            remove
            {
                PropertyChangedEventHandler originalHandler;
                PropertyChangedEventHandler currentHandler = PropertyChangedEvent;
                do
                {
                    originalHandler = currentHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(originalHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange(ref PropertyChangedEvent, newHandler, originalHandler);
                } while (currentHandler != originalHandler);
            }
        }

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied so that a concurrent unsubscribe cannot null it between the
            // check and the call.
            var handler = this.PropertyChangedEvent;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are removed from non-debug builds,
        /// so the check costs nothing in release.
        /// </summary>
        [DebuggerStepThrough]
        [Conditional("DEBUG")]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // When the flag is false, an invalid name is detected but nothing is reported.
                string msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown when an invalid property name
        /// is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; } = false;
    }

}
