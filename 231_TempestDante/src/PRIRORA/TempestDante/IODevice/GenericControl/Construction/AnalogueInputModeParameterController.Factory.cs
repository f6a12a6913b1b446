/*
 * Builds parameter controllers for particular parameter types: two factories derive from the
 * generic enum factory and add no code, while the other two report which parameter type they
 * control and wrap a generic function, created from the supplied function id, in a matching
 * controller.
 */
using System;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.GenericControl.Construction;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using AnalogueInputMode = PRIRORA.WelveZo.AnalogueInputMode;

namespace PRIRORA.TempestDante.IODevice.GenericControl.Construction
{
    public sealed class AnalogueInputModeParameterControllerFactory : EnumParameterControllerFactory<AnalogueInputMode>
    {
    }

    public sealed class LocalOwnershipStateParameterControllerFactory : ParameterControllerFactory
    {
        protected override Type ControlledParameterType => typeof(EnumParameter<JalveVik.Ownership.OwnershipState>);

        protected override ParameterController Build(Args args)
        {
            // The ownership enum function starts at Unowned, uses the two given menu path strings
            // and has no automatic section.
            var ownership = new EnumParameterControlEnumGenericFunction<JalveVik.Ownership.OwnershipState>(args.FunctionId, new[] { "Own ", "Ownership" }, AutoSection.NotSet, EnumValueEventArgs<JalveVik.Ownership.OwnershipState>.GetEnumValueEventArgs(JalveVik.Ownership.OwnershipState.Unowned));
            // The switch function is built but not kept here, and its name is the function id's
            // name with ".Switch" appended.
            new LocalOwnershipEnumSwitchFunction(args.FunctionId, args.FunctionId.Name + ".Switch");
            return new EnumParameterController<JalveVik.Ownership.OwnershipState>(ownership);
        }
    }

    public sealed class LedColourParameterControllerFactory : EnumParameterControllerFactory<LedColourType>
    {
    }

    public sealed class OwnerNameParameterFactory : ParameterControllerFactory
    {
        protected override Type ControlledParameterType => typeof(TempestDante.IODevice.Ownership.OwnerNameParameter); 

        protected override ParameterController Build(Args args)
        {
            return new OwnerNameParameterController(new OwnerNameGenericFunction(args.FunctionId, null));
        }
    }
}
