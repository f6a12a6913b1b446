namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Joins an enum parameter to a switch, through the switch function's converter.
    /// </summary>
    public class BoolToEnumParameterController<TEnum> : ParameterController<TEnum>
    {
        public BoolToEnumParameterController(EnumParameterControlBoolGenericFunction<TEnum> function)
            : base(function)
        {
        }
    }
}
