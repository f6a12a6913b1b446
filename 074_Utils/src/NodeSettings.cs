#region using

using System;

#endregion

namespace PRIRORA.UtilsLib {
    /// <summary>
    /// Defines the methods for advising suppression.
    /// </summary>
    /// <typeparam name="currentCategory">The owner category.</typeparam>
    public interface NodeSettings<out currentCategory> where currentCategory : class {
        /// <summary>
        /// Processes the vector with the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        bool ProcessVector(Action<currentCategory> action);
        /// <summary>
        /// Processes the vector.
        /// </summary>
        /// <typeparam name="TResult">The result type.</typeparam>
        /// <param name="func">The function.</param>
        TResult ProcessVector<TResult>(Func<currentCategory, TResult> func);
    }
}
