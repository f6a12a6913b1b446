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
    internal sealed class OutlineInvoker< T, U >
    {

        /// <summary>
        ///   Initializes a new instance of the <see cref="OutlineInvoker{T, U}" />
        ///   class with the specified values.
        /// </summary>
        ///
        /// <param name="portValue">
        ///   The value that describes the port range whose name is to be changed.
        /// </param>
        /// <param name="nameValue">
        ///   The value that describes the new name of the port range.
        /// </param>
        [System.Diagnostics.DebuggerHidden]
        public OutlineInvoker( T portValue, U nameValue )
        {
            // Both values are stored as given; null is accepted and compares equal to another null
            // in Equals.
            this.portValue = portValue;
            this.nameValue = nameValue;
        }

        /// <summary>
        ///   Gets the name of the port range whose name is to be changed.
        /// </summary>
        public T port
        {
            get { return portValue; }
        }

        /// <summary>
        ///   Gets the new name of the port range.
        /// </summary>
        public U name
        {
            get { return nameValue; }
        }

        /// <summary>
        /// Backing fields are hidden from the debugger so only the port and name properties show.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
        private readonly T portValue;

        [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
        private readonly U nameValue;

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals( object value )
        {
            // A null or differently typed argument fails the cast and the method returns false.
            var other = value as OutlineInvoker< T, U >;
            // Default comparers are used so value types compare without boxing and nulls compare
            // safely.
            if( !( other is null ) &&
                EqualityComparer< T >.Default.Equals( portValue, other.portValue ) &&
                EqualityComparer< U >.Default.Equals( nameValue, other.nameValue ) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The hash mixes both fields, so instances that are Equals also hash the same, keeping
        /// dictionary and set lookups consistent.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        => unchecked( ( ( -1629290530 * -1521134295 ) + EqualityComparer< T >.Default.GetHashCode( portValue ) ) * -1521134295 + EqualityComparer< U >.Default.GetHashCode( nameValue ) );

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        => $"{{ port = {portValue}, name = {nameValue} }}";
    }
}
