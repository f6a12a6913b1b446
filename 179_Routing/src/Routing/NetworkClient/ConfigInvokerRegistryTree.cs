/*
 * Creates name.AutoRoute and name.AutoRoutingContext functions and forwards the Subjects of each
 * routing config received by the context function to the auto-route function.
 */
namespace Routing.NetworkClient
{
    public sealed class ConfigInvokerRegistryTree
    {
        private readonly AutoRoutingTriggerSwitchAssignerFunction autoRouteFunction;

        public ConfigInvokerRegistryTree(string name)
        {
            this.autoRouteFunction = new AutoRoutingTriggerSwitchAssignerFunction(name + ".AutoRoute");
            new AutoRoutingContextAssignerFunction(
                name + ".AutoRoutingContext")
                .RoutingConfigReceived += OnRoutingConfigReceived;
        }

        // ReSharper disable once UnusedParameter.Local
        private void OnRoutingConfigReceived(object sender, CommandLoaderRegistryTree routingConfig)
        {
            // A null Subjects is passed on as well; once connected, it leads to the no-auto-route
            // legends.
            this.autoRouteFunction.ProcessInputSubjects(routingConfig.Subjects);
        }
    }
}
