/*
 * Base class for objects that report property changes through INotifyPropertyChanged. Subclasses
 * call PublishDirectory with a property name, and in DEBUG builds JoinEmulator can first check
 * that name against the object's real properties.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public abstract class DockingPaneOptions : INotifyPropertyChanged
    {
        protected DockingPaneOptions( ) { }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void PublishDirectory(String propertyName)
        {
            // Copying the delegate to a local means a handler that unsubscribes between the null
            // check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// ConditionalAttribute removes calls to this method from any caller compiled without
        /// DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
         [DebuggerStepThrough]
        public void JoinEmulator(string propertyName)
        {

            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // An unknown name throws only when a subclass overrides ThrowOnInvalidPropertyName
                // to return true; otherwise the check has no effect.
                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName
        {
            get
            {
                return false;
            }
        }
    }
}
