// ReSharper disable once CheckNamespace
namespace PRIRORA.TalbeVik
{
    using System;

    // This interface provides non-generic access to the Condition class.
    // This is useful if we want to store Conditions based on various types in a single collection
    // ReSharper disable once InconsistentNaming
    internal interface ICondition
    {
        /// <summary>
        /// Throws InvalidCastException unless TType is exactly the stored type.
        /// </summary>
        TType GetValue<TType>();

        Type GetValueType();

        string ValueToString();
    }
}
