using System;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.SolraLor.GenericControl.Construction
{
    /// <summary>
    /// Builds a switch function, named by its function id and neither stored nor grouped, for
    /// each on/off parameter (bool, pulse and switch parameters).
    /// </summary>
    public sealed class BoolParameterControllerFactory : ParameterControllerFactory
    {
        protected override Type ControlledParameterType
        {
            get { return typeof(Parameter<bool>); }
        }

        protected override ParameterController Build(Args args)
        {
            return new BoolParameterController(new BoolParameterControlBoolGenericFunction(args.FunctionId, new[] { args.FunctionId.Name }, AutoSection.NotSet));
        }
    }
}
