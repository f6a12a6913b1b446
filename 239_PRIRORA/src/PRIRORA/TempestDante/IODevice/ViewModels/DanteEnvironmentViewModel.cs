/*
 * Root view model of the Dante environment. Its children are a recalibrate-all switch, a service
 * discovery view model and the shared device registry singleton. Load builds the switch's assigner
 * control in a per-rack-object scope, then binds it to the console-wide RecalibrateAllOwned
 * function.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.ViewModels;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public sealed class DanteEnvironmentViewModel : ContainerViewModel
    {
        public DanteEnvironmentViewModel()
        {
            AddChildren(this.RecalibrateAllOwned = new LedSwitchAssignerControlViewModel(), this.ServiceDiscovery = new ServiceDiscoveryViewModel(), this.DanteDevicesRegistry);
        }

        public LedSwitchAssignerControlViewModel RecalibrateAllOwned { get; }

        public ServiceDiscoveryViewModel ServiceDiscovery { get; }

        public DanteDevicesRegistryViewModel DanteDevicesRegistry
        {
            [DebuggerStepThrough]
            get { return DanteDevicesRegistryViewModel.Instance; }
        }

        public override void Load()
        {
            base.Load();

            var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerRackObject
              , Regular = 0
              , Index = 0
            };

            // The scope is disposed as soon as the control is built, before it is assigned to its
            // function.
            using (scope)
            {
                this.RecalibrateAllOwned.BuildAssignerControl(scope, nameof(this.RecalibrateAllOwned));
            }

            // The function uses PerConsole regularity, while the control was built with
            // PerRackObject.
            this.RecalibrateAllOwned.AssignControlToFunction(
                new NetworkFunctionId("RecalibrateAllOwned", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionsHelper.FunctionsLocation));
        }
    }
}
