namespace PRIRORA.TalbeVik
{
    using System;

    /// <summary>
    /// Interface abstraction for an encapsulated value
    /// </summary>
    internal interface ITypedValue
    {
        #region Operations

        /// <summary>
        /// Cast the encapsulated value to the specified type TOut
        /// </summary>
        /// <typeparam name="TOut">The type to cast to</typeparam>
        /// <returns>The encapsulated value cast to type TOut</returns>
        TOut CastTo<TOut>();

        /// <summary>
        /// Return the type of the encapsulated value
        /// </summary>
        /// <returns>The type of the encapsulated value</returns>
        Type GetValueType();

        /// <summary>
        /// Return a string representing the encapsulated value
        /// </summary>
        /// <returns>
        /// A string representing the encapsulated value, or 
        /// an empty string if the encapsulated value is null
        /// </returns>
        string GetValueString();

        #endregion
    }
}
