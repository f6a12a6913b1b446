using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BulkIO.GenericControl
{
    /// <summary>
    ///   Contains <see cref="EventArgs" /> for a port range name store event.
    /// </summary>
    ///
    /// <typeparam name="T">
    ///   The type of a value that describes the port range whose name is to be changed.
    /// </typeparam>
    ///
    /// <typeparam name="U">
    ///   The type of a value that describes the new name of the port range.
    /// </typeparam>
    internal sealed class StoreEventArgs< T, U >
    {

        /// <summary>
        ///   Initializes a new instance of the <see cref="StoreEventArgs{T, U}" />
        ///   class with the specified values.
        /// </summary>
        ///
        /// <param name="portRangeValue">
        ///   The value that describes the port range whose name is to be changed.
        /// </param>
        /// <param name="newNameValue">
        ///   The value that describes the new name of the port range.
        /// </param>
        [System.Diagnostics.DebuggerHidden]
        public StoreEventArgs( T portRangeValue, U newNameValue )
        {
            // Both values are stored unchanged; null is allowed for reference types and is handled
            // by Equals and GetHashCode.
            this.portRangeValue = portRangeValue;
            this.newNameValue = newNameValue;
        }

        /// <summary>
        ///   Gets the name of the port range whose name is to be changed.
        /// </summary>
        public T portRange
        {
            get { return portRangeValue; }
        }

        /// <summary>
        ///   Gets the new name of the port range.
        /// </summary>
        public U newName
        {
            get { return newNameValue; }
        }

        /// <summary>
        /// Backing fields are hidden in the debugger so the portRange and newName properties are
        /// what appears.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
        private readonly T portRangeValue;

        [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
        private readonly U newNameValue;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals( object value )
        {
            // A null or other type makes the cast yield null, which falls through to false.
            var other = value as StoreEventArgs< T, U >;
            if( !( other is null ) &&
                EqualityComparer< T >.Default.Equals( portRangeValue, other.portRangeValue ) &&
                EqualityComparer< U >.Default.Equals( newNameValue, other.newNameValue ) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The unchecked block lets the multiply and add wrap on overflow instead of throwing, so
        /// any field values give a hash. Equal instances always hash alike.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        => unchecked( ( ( -617921513 * -1521134295 ) + EqualityComparer< T >.Default.GetHashCode( portRangeValue ) ) * -1521134295 + EqualityComparer< U >.Default.GetHashCode( newNameValue ) );

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        => $"{{ portRange = {portRangeValue}, newName = {newNameValue} }}";
    }
}
