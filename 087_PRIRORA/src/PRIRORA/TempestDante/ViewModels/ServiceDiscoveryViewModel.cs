/*
 * Hosts a single LED switch assigner control as its only child and, on Load, builds it for the
 * RefreshDanteDevices function, then binds it to that function's network id.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.TempestDante.ViewModels
{
    public class ServiceDiscoveryViewModel : ContainerViewModel
    {
        private readonly LedSwitchAssignerControlViewModel versionLengthAndactiveKeywords;

        public ServiceDiscoveryViewModel()
        {
            AddChildren(new ViewModel[]
            {
                versionLengthAndactiveKeywords = new LedSwitchAssignerControlViewModel()
            });
        }


        /// <summary>
        /// Exposes the child created in the constructor; the same instance is returned on every
        /// read.
        /// </summary>
        public LedSwitchAssignerControlViewModel RefreshDevices => versionLengthAndactiveKeywords;

        public override void Load()
        {
            base.Load();

            // The scope is disposed right after BuildAssignerControl, so the binding below happens
            // outside it.
            using (var scope = new AssignerScope { Regularity = AssignerRegularity.NotSet, Regular = 0, Index = 0 })
            {
                RefreshDevices.BuildAssignerControl(scope, "RefreshDanteDevices");
            }

            // Uses PerConsole with index 0, unlike the NotSet scope used to build the control;
            // placement comes from AssignerFunctionsHelper.
            RefreshDevices.AssignControlToFunction(new NetworkFunctionId("RefreshDanteDevices", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionsHelper.FunctionsLocation));
        }
    }
}
