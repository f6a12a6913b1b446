/*
 * Gives derived classes a PropertyChanged event and a helper to raise it. A debug-only check looks
 * up a property name in the instance's TypeDescriptor properties and throws on an unknown name
 * only when a subclass opts in.
 */
using System.ComponentModel;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( string propertyName )
        {
            var handler = PropertyChanged;
            handler?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        /// <summary>
        /// Conditional removes every call to this method from builds without DEBUG defined, not
        /// just its body.
        /// </summary>
        [Conditional( "DEBUG" )]
        [DebuggerStepThrough]
        public void VerifyPropertyName( string propertyName )
        {
            // Verification only occurs in DEBUG builds.
            if( TypeDescriptor.GetProperties( this)[propertyName] == null )
            {
                var msg                             = "Invalid property name: " + propertyName;

                // The default is false, so an unknown name is silently ignored unless a subclass
                // overrides this to return true.
                if( ThrowOnInvalidPropertyName )
                    throw new System.Exception( message: msg );
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName => false;
    }
}
