/*
 * Base class for objects that raise PropertyChanged. Subscriptions are added and removed through a
 * lock-free compare-and-swap loop on a private delegate field. Derived classes raise the event
 * through OnPropertyChanged. VerifyPropertyName runs only in DEBUG builds and checks a name
 * against the object's TypeDescriptor properties; it throws only if a derived class turns
 * ThrowOnInvalidPropertyName on.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public abstract class Domain : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler propertyChanged;

        protected Domain()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Delegates are immutable, so a combined delegate is built and published only if
                // the field still holds the one it was built from. If another thread changed the
                // field meanwhile, CompareExchange returns that newer value and the loop retries
                // with it.
                PropertyChangedEventHandler handler = propertyChanged;
                while (true)
                {
                    PropertyChangedEventHandler handlerIn = handler;
                    PropertyChangedEventHandler handlerNew = (PropertyChangedEventHandler)Delegate.Combine(handlerIn, value);
                    handler = Interlocked.CompareExchange(ref propertyChanged, handlerNew, handlerIn);
                    if (ReferenceEquals(handler, handlerIn))
                        break;
                }
            }
            remove
            {
                PropertyChangedEventHandler handler = propertyChanged;
                while (true)
                {
                    PropertyChangedEventHandler handlerIn = handler;
                    // Same retry loop as add; removing a handler that is not subscribed leaves the
                    // list as it was.
                    PropertyChangedEventHandler handlerNew = (PropertyChangedEventHandler)Delegate.Remove(handlerIn, value);
                    handler = Interlocked.CompareExchange(ref propertyChanged, handlerNew, handlerIn);
                    if (ReferenceEquals(handler, handlerIn))
                        break;
                }
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The field is read once, so a handler removed on another thread during this call may
            // still be invoked from that snapshot.
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // The lookup uses the runtime object, so properties declared by derived classes are
            // found.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                    throw new Exception(msg);

            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; } = false;
    }

}
