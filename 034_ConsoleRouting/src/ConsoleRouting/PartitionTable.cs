using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;


namespace ConsoleRouting
{
    /// <summary>
    /// Creates the set of assigner functions for one routing context; each function is named from
    /// the context name plus a suffix, so context names must be unique to keep function names
    /// distinct.
    /// </summary>
    internal sealed class RoutingContextFunctions
    {
        private readonly string _context;
        private readonly AutoRouteFunction autoRouteFunction;

        internal RoutingContextFunctions(string context)
        {
            _context = context;

            // Create an AssignerFunction to show the success (or not) of the routing request.
            new ManualRoutingAssignerFunction (FunctionName);
            // Create an AssignerFunction to perform routing queries.
            new RoutingQueryAssignerFunction (FunctionName + ".RoutingQuery");
            // Create an AssignerFunction to perform route queries.
            new RoutesQueryAssignerFunction (FunctionName + ".RoutesQuery");
            // Create an AssignerFunction to show the automatic registration of an auto-routed destination.
            autoRouteFunction = new AutoRouteFunction(FunctionName + ".AutoRoute");
            // Create an AssignerFunction to enable/disable auto-routing.
            var autoRoutingContext = new QueueSettings(FunctionName + ".AutoRoutingContext");
            // Changing the auto-routing context restarts the auto-route query for the new
            // subjects.
            autoRoutingContext.InputReceived += OnAutoRoutingContext;
        }

        public string Context
        {
            get { return _context; }
        }

        private string FunctionName
        {
            get { return Context; }
        }

        void OnAutoRoutingContext(object sender, RoutingValueEventArgs e)
        {
            autoRouteFunction.EnableAutoRouting(e.Subjects);
        }
    }

    /// <summary>
    /// Exported through MEF; one set of routing functions is built for every imported context
    /// provider when the service is composed.
    /// </summary>
    [Export(typeof(FileListServerLayout))]
    sealed class RoutingContextService : FileListServerLayout
    {
        [ImportingConstructor]
        private RoutingContextService([ImportMany] IEnumerable<RoutingContextProvider> routingContexts)
        {
            // The functions are not kept here; their construction is their only use in this loop.
            foreach (var context in routingContexts)
                new RoutingContextFunctions(context.Context);
        }
    }
}
