/*
 * Base for classes that act on one route path within the routing engine. It keeps the engine and
 * path given at construction and exposes a Result that derived classes set and callers read. It
 * also offers two engine lookups: the local host ID, and resolution of a host ID to its node.
 * Disposing with disposing true drops both references.
 */
namespace PRIRORA.RoutingEngine {
    using System.Runtime.Serialization;
    
    
    internal abstract class DomainLayoutServerLayout : global::Utils.StubInfoServerLayout {

        private global::PRIRORA.RoutingEngine.Result result;

        private global::PRIRORA.RoutingEngine.TemplateListServerLayout engine;

        private global::PRIRORA.RoutingEngine.Route.ConditionSetServerLayout path;

        protected DomainLayoutServerLayout(global::PRIRORA.RoutingEngine.TemplateListServerLayout routingEngine, global::PRIRORA.RoutingEngine.Route.ConditionSetServerLayout routePath) {
            StreamingContext = routingEngine;
            Path = routePath;
        }

        /// <summary>
        /// Anyone can read it, but only derived classes write it; it holds the outcome of the last
        /// operation that set it.
        /// </summary>
        public global::PRIRORA.RoutingEngine.Result Result {
            get {
                return result;
            }
            protected set {
                result = value;
            }
        }
        
        protected global::PRIRORA.RoutingEngine.TemplateListServerLayout StreamingContext {
            get {
                return engine;
            }
            private set {
                engine = value;
            }
        }
        
        protected global::PRIRORA.RoutingEngine.Route.ConditionSetServerLayout Path {
            get {
                return path;
            }
            private set {
                path = value;
            }
        }
        
        /// <summary>
        /// ToggleTemplate and ConnectContext both dereference StreamingContext, so they need an
        /// instance that has not been disposed with disposing true.
        /// </summary>
        protected global::PRIRORA.SolraLor.HostID ToggleTemplate {
            get {
                return  StreamingContext.UncheckMethod.LocalID;
            }
        }
        
        protected global::PRIRORA.RoutingEngine.DeploymentEditorServerLayout ConnectContext(global::PRIRORA.SolraLor.HostID hostId) {
            return StreamingContext.GenerateDockingPane.SearchPartition.DisconnectAspect(hostId);
        }
        
        /// <summary>
        /// The references are cleared only on explicit disposal, and base.ConnectProject runs in
        /// the finally block whichever branch is taken.
        /// </summary>
        protected override void ConnectProject(bool disposing) {
            try {
                if (disposing) {
                    StreamingContext = null;
                    Path = null;
                }
            }
            finally {
                base.ConnectProject(disposing);
            }
        }
    }
}
