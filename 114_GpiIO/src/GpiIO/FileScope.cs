using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.GpiIO
{
    #region "FileScope" class
    /// <summary>
    /// All the global declarations related to the project are written here.
    /// </summary>
    internal static class FileScope
    {
        #region "Fields"

        /// <summary>
        /// Global trace object that provides configurable tracing for the project.
        /// </summary>
        public static readonly PRIRORA.Severity.SeverityTraceSource parentName = new PRIRORA.Severity.SeverityTraceSource("GpiIO", true);

        #endregion
    }
    #endregion
    #region "ProjectEventArgs<T0,T1>" class

    /// <summary>
    /// This template class can be used to create generic Event arguments that can carry up to 2 ( two )
    /// arguments. The definition of the parameters should be provided during creation time. It enables
    /// you to create an object that can be easily passed as an argument for your custom event. It enables
    /// you to have an events which doesn't have the argument named "sender" of type "object" and one or
    /// more predefined event argument types.
    /// </summary>
    internal sealed class ProjectEventArgs<T0, T1>
    {
        #region Properties & Initializations

        /// <summary>
        /// First argument of the event.
        /// </summary>
        [field: DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T0 parentName;

        /// <summary>
        /// Gets - First argument of the event.
        /// </summary>
        public T0 gpio
        {
            get { return parentName; }
        }

        /// <summary>
        /// Second argument of the event.
        /// </summary>
        [field: DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private readonly T1 lastSyncObject;

        /// <summary>
        /// Gets - Second argument of the event.
        /// </summary>
        public T1 pinIsSet
        {
            get { return lastSyncObject; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Creates a new object to hold event data.
        /// </summary>
        /// <param name="parentName">First argument of the event.</param>
        /// <param name="lastSyncObject">Second argument of the event.</param>
        [DebuggerHidden]
        public ProjectEventArgs
        (
            T0 parentName,
            T1 lastSyncObject
        )
        {
            // Both values are fixed at construction; with reference types only the reference is
            // held, so the object it points to can still change and alter Equals and the hash
            // afterwards.
            this.parentName = parentName;
            this.lastSyncObject = lastSyncObject;
        }

        #endregion

        #region Public Overridden Methods

        /// <summary>
        /// Gets the string representation of the values of all the fields in this object.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            var bodyBuilder = new System.Text.StringBuilder();
            bodyBuilder.Append("{ gpio = ");
            // StringBuilder.Append(object) writes nothing for a null reference-type argument, so a
            // null gpio gives "{ gpio = , pinIsSet = ... }".
            bodyBuilder.Append(parentName);
            bodyBuilder.Append(", pinIsSet = ");
            bodyBuilder.Append(lastSyncObject);
            bodyBuilder.Append(" }");

            return bodyBuilder.ToString();
        }

        /// <summary>
        /// Compares this instance to a given ProjectEventArgs object.
        /// </summary>
        /// <returns>
        /// Returns boolean value that signifies the equality of this object
        /// and the parameter 'value'.
        /// </returns>
        /// <param name="value">The value to compare against. This can be null.</param>
        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Exact-type match only: the class is sealed, so "as" fails for any other closed
            // generic, and a ProjectEventArgs<int, bool> never equals a ProjectEventArgs<int,
            // string> even when the values match.
            var maybeThis = value as ProjectEventArgs<T0, T1>;
            // Null or a foreign type returns false instead of throwing, so callers may pass null
            // as the parameter documents.
            return maybeThis != null
                && EqualityComparer<T0>.Default.Equals(this.parentName, maybeThis.parentName)
                && EqualityComparer<T1>.Default.Equals(this.lastSyncObject, maybeThis.lastSyncObject);
        }

        /// <summary>
        /// Returns the hash code for the current instance.
        /// Used in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current object.
        /// </returns>
        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed and multiplier only need to stay fixed; changing them is harmless as long
            // as Equals and GetHashCode still use the same fields.
            var hashCode = -109866617;
            {
                // Arithmetic is unchecked by default, so the multiply wraps on overflow instead of
                // throwing; keep the same two fields here as in Equals, or equal objects can end
                // up with different hash codes.
                hashCode = (-1521134295) * hashCode + EqualityComparer<T0>.Default.GetHashCode(this.parentName);
                hashCode = (-1521134295) * hashCode + EqualityComparer<T1>.Default.GetHashCode(this.lastSyncObject);
            }
            return hashCode;
        }

        #endregion
    }
    #endregion
}
