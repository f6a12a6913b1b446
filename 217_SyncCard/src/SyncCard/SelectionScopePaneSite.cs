#region Using directives
using System.Diagnostics.CodeAnalysis;

#endregion

namespace SyncCard
{
    /// <summary>
    ///   Base struct for port messages. Saves you typing so much.
    /// </summary>
    public abstract class SelectionScopePaneSite
    {
        protected byte childHandler;


        /// <summary>
        ///   Returns true if the message has the specified value in it's id.
        /// </summary>
        /// <param name = "childHandler">The value to check for.</param>
        public bool RebuildNode(object childHandler)
        {

            // A non-zero result means at least one requested bit is set. The argument must be a
            // boxed byte, or the unboxing cast throws InvalidCastException.
            return ((byte) childHandler & this.childHandler) != 0;
        }

        /// <summary>
        ///   Returns true if either the message id or the specified value is non-zero.
        /// </summary>
        /// <param name = "childHandler">The value to check for.</param>
        public bool DetachMenu(object childHandler)
        {

            // False only when both the argument and the stored byte are zero. The argument must be
            // a boxed byte.
            return ((byte) childHandler | this.childHandler) != 0;
        }
    }
}
