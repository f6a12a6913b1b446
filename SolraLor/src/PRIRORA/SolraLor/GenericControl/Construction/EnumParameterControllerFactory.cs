using System;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SolraLor.GenericControl.Construction
{
    /// <summary>
    /// Builds an enum function, named by its function id, neither stored nor grouped and showing
    /// the enum's default value until a parameter is attached, for each enum parameter of TEnum.
    /// </summary>
    public abstract class EnumParameterControllerFactory<TEnum> : ParameterControllerFactory where TEnum : struct, Enum
    {
        protected override Type ControlledParameterType
        {
            get { return typeof(EnumParameter<TEnum>); }
        }

        protected override ParameterController Build(Args args)
        {
            return new EnumParameterController<TEnum>(new EnumParameterControlEnumGenericFunction<TEnum>(args.FunctionId, new[] { args.FunctionId.Name }, AutoSection.NotSet, EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(default(TEnum))));
        }
    }
}
