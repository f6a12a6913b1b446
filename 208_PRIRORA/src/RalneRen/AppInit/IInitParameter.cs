using System;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace RalneRen.AppInit
{
    /// <summary>
    ///     Interface for InitParameter to allow us to save InitParameter's of different types.
    /// </summary>
    internal interface IInitParameter
    {
        /// <summary>
        /// This throws InvalidCastException unless TResult matches the stored type exactly.
        /// </summary>
        TResult GetValue<TResult>();
        Type GetValueType();
        string GetValueString();
    }
}
