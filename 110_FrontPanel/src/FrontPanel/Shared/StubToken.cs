/*
 * Exposes a PhysicalModel enum value as a form helper that also serves as the console's
 * physical-model store. The constructor builds an enum control with the labels PMdl and PhysModel,
 * passes it with a registry component and a scope to ReduceDatabase, and then calls BuildPane on
 * the registry component. CurPhysicalModel reads the value from LoadProcess and writes it through
 * DisposeContext.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;

namespace FrontPanel.Shared
{
    public class StubToken : FormHelper<PhysicalModel>, ConsoleHardwareConfiguration.IPhysicalModelStore
    {
        public StubToken(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed,
            EnumValueEventArgs<PhysicalModel> firstName)
            : base( firstName, null )
        {
            // The initial enum value goes to the base constructor; the control takes the caller's
            // name, regularity and two integers.
            ControlConverter<PhysicalModel>af=new ControlConverter<PhysicalModel>(
                nextPropStore, syncObjectCache, activeManager, wrapperDisposed, new[] {"PMdl","PhysModel"}, this, 
                /*Don't care what we set, because we should only be showing one of these control values*/
                DisplayAs.ArrayStack);
            RegistryEventArgs bf;
            // The registry component is captured inline so BuildPane can be called on it after
            // ReduceDatabase has received all three parts.
            ReduceDatabase(af,(bf= new RegistryEventArgs(this)), new DeploymentScope(this));
            bf.BuildPane();
        }

        public PhysicalModel CurPhysicalModel
        {
            get { return LoadProcess.EnumValue; }
            // Each set wraps the value in new event args and passes false, the same flag
            // ViewLayout uses when it forces its switch value.
            set { DisposeContext(new EnumValueEventArgs<PhysicalModel>(value), false); }
        }

        protected override void UpdateHardware() { }
    }
}
