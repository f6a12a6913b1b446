/*
 * Non-generic view of a wrapped value, readable by type or text.
 */
namespace PRIRORA.TalbeVik
{
    #region Using Statements
    using System;
    #endregion

    internal interface IGenericWrap
    {
        TWrap GetValue<TWrap>();

        Type GetValueType();

        string GetValueString();
    }
}
