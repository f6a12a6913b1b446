using System;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Joins an enum parameter to an enum function of the same type.
    /// </summary>
    public class EnumParameterController<TEnum> : ParameterController<TEnum> where TEnum : struct, Enum
    {
        public EnumParameterController(EnumParameterControlEnumGenericFunction<TEnum> function)
            : base(function)
        {
        }
    }
}
