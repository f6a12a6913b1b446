/*
 * A manual-routing view model that turns five UI commands into calls on an IManualRoutingService.
 * The constructor stores the results provider and builds the commands; each command body reads the
 * provider's selection, packs what it needs into a small operation object, and passes that
 * object's Execute method to FormatConfigAndTestStream. The subjects given to
 * ViewGroupAndTestStream decide, through UpdateSession and StartOrStopSession, whether a session
 * is started or stopped, and nothing is sent while ServiceIsReady is false. Make operations carry
 * an id from a static counter and report back through the operation-completed event, whose add and
 * remove accessors use compare-and-swap loops.
 */
namespace Routing.ViewModels
{
    public partial class ReferenceSettingsRegistryTree
        : TreeNodeProviderRegistryTree<PRIRORA.Routing.Remote.Routing.IManualRoutingService, PRIRORA.Routing.Remote.Routing.IRoutingServiceCallback>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceSettingsRegistryTree"/> class
        /// </summary>
        public ReferenceSettingsRegistryTree(PartitionSettingsRegistryTree results)
        {
            // The provider is stored before the commands exist and is not null-checked here; every
            // command body dereferences it when it runs, so it must stay set until Dispose clears
            // it.
            this.provider = results;
            CreateCommands();
        }

        /// <summary>
        /// The trace source
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource(
            "Routing.ViewModels.ManualRoutingViewModel",
            true);

        public const int activeUrlAndcancelInitialized = 0;

        /// <summary>
        /// The last operation id issued. It is static, so all instances draw from one sequence, and
        /// 0 means no id has been issued yet.
        /// </summary>
        static int lastOperationId = 0;

        static int NextOperationId()
        {
            // At int.MaxValue the counter wraps to 1 instead of overflowing to a negative number,
            // so 0 is never handed out. For example, 5 gives 6, and 2147483647 gives 1.
            if (lastOperationId == int.MaxValue)
            {
                return lastOperationId = 1;
            }
            else
            {
                return lastOperationId = lastOperationId + 1;
            }
        }

        /// <summary>
        /// Gets the number of OperationIds issued
        /// </summary>
        public static int GenerateFileAndTestStream()
        {
            // Returns the last id issued. After a wrap from int.MaxValue back to 1, this no longer
            // equals the number of ids handed out.
            return lastOperationId;
        }

        /// <summary>
        /// The provider of the query results
        /// </summary>
        private PartitionSettingsRegistryTree provider;

        /// <summary>
        /// Set only by ViewGroupAndTestStream. When null, StartOrStopSession stops the session
        /// instead of starting one; the command bodies also write it into their trace messages.
        /// </summary>
        private PRIRORA.Routing.Remote.SubjectCollection subjects;

        /// <summary>
        /// Backing delegate for the completion event. OnOperationCompleted invokes it, and Dispose
        /// sets it to null.
        /// </summary>
        private System.EventHandler<DriveLoaderRegistryTree> operationCompleted;

        /// <summary>
        /// Event raised when a manual make operation completes
        /// </summary>
        public event System.EventHandler<DriveLoaderRegistryTree> generatorCountAndcancelInitialized
        {
            add
            {
                System.EventHandler<DriveLoaderRegistryTree> original;
                System.EventHandler<DriveLoaderRegistryTree> comparand;

                // Lock-free subscribe: read the current delegate, build a new combined one, and
                // install it only if the field still holds what was read. If another thread
                // changed the field meanwhile, CompareExchange returns that newer value and the
                // loop retries with it, so no concurrent subscription is lost.
                original = this.operationCompleted;
                do
                {
                    comparand = original;
                    System.EventHandler<DriveLoaderRegistryTree> value2 = (System.EventHandler<DriveLoaderRegistryTree>)
                        System.Delegate.Combine(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange(ref this.operationCompleted, value2, comparand);
                } while (original != comparand);
            }

            remove
            {
                System.EventHandler<DriveLoaderRegistryTree> original;
                System.EventHandler<DriveLoaderRegistryTree> comparand;

                // Same compare-and-swap loop as add, using Delegate.Remove. Removing a handler
                // that was never added leaves the list unchanged and ends the loop on the first
                // pass.
                original = this.operationCompleted;
                do
                {
                    comparand = original;
                    System.EventHandler<DriveLoaderRegistryTree> value2 = (System.EventHandler<DriveLoaderRegistryTree>)
                        System.Delegate.Remove(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange(ref this.operationCompleted, value2, comparand);
                } while (original != comparand);
            }
        }

        private void OnOperationCompleted(DriveLoaderRegistryTree results)
        {
            // The field is copied to a local so that an unsubscribe on another thread between the
            // null check and the call cannot leave a null to invoke.
            System.EventHandler<DriveLoaderRegistryTree> handler = this.operationCompleted;
            if (handler != null)
            {
                // Handlers run synchronously on the thread that calls this method. For make
                // operations, that is the thread running MakeRoutesOperation.Execute.
                handler(this, results);
            }
        }

        /// <summary>
        /// Event raised when the service has become ready
        /// </summary>
        private System.EventHandler serviceReady;

        /// <summary>
        /// Raised by OnServiceReady, which TestCommand calls after it has applied the current
        /// subjects.
        /// </summary>
        public event System.EventHandler namesInstanceAndcancelInitialized
        {
            add
            {
                System.EventHandler original;
                System.EventHandler comparand;

                original = this.serviceReady;
                do
                {
                    comparand = original;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange(ref this.serviceReady, value2, comparand);
                } while (original != comparand);
            }

            remove
            {
                System.EventHandler original;
                System.EventHandler comparand;

                original = this.serviceReady;
                do
                {
                    comparand = original;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(comparand, value);
                    original = System.Threading.Interlocked.CompareExchange(ref this.serviceReady, value2, comparand);
                } while (original != comparand);
            }
        }

        private void OnServiceReady()
        {
            // The handler is copied to a local for the same reason as in OnOperationCompleted.
            System.EventHandler handler = this.serviceReady;

            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Update from a new target
        /// </summary>
        public void ViewGroupAndTestStream(PRIRORA.Routing.Remote.SubjectCollection urlList)
        {
            // The subjects are stored first so that a later TestCommand call can apply them if the
            // service is not ready yet. Only the latest value is kept.
            this.subjects = urlList;
            UpdateSession();
        }

        private void UpdateSession()
        {
            // Not ready yet, so nothing is sent. TestCommand calls UpdateSession again once
            // readiness is signalled.
            if (!ServiceIsReady)
            {
                return;
            }

            // Otherwise we need to do asynchronous work.. Contact the service

            FormatConfigAndTestStream(this.StartOrStopSession);
        }

        /// <summary>
        /// Every instance shares the one static trace source. The command bodies log their Start,
        /// Stop, Verbose and Error events through this property.
        /// </summary>
        protected override System.Diagnostics.TraceSource Trace
        {
            get    
            {
                return traceSource;
            }
        }

        /// <summary>
        /// Creates the commands.
        /// </summary>
        private void CreateCommands()
        {
            // Each command only forwards its parameter to one Execute handler. The two make
            // commands read the parameter for a Push flag; the three unmake commands ignore it.
            this.MakeSelectedRoutesToSubjects = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = this.ExecuteMakeSelectedRoutesToSubjects,
            };
            this.ReplaceSelectRoutesToSubjects = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = this.ExecuteReplaceSelectRoutesToSubjects,
            };
            this.UnmakeSelectedRoutesToSubjects = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = this.ExecuteUnmakeSelectedRoutesToSubjects,
            };
            this.UnmakeAllRoutesToSubjects = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = this.ExecuteUnmakeAllRoutesToSubjects,
            };
            this.UnmakeAllRoutesToSelected = new AttachedCommandBehavior.SimpleCommand
            {
                ExecuteDelegate = this.ExecuteUnmakeAllRoutesToSelected,
            };
        }

        private System.Windows.Input.ICommand makeSelectedRoutesToSubjects;
        /// <summary>
        /// Gets the make selected/making command
        /// </summary>
        public System.Windows.Input.ICommand MakeSelectedRoutesToSubjects
        {
            get { return this.makeSelectedRoutesToSubjects; }
            private set { this.makeSelectedRoutesToSubjects = value; }
        }

        private System.Windows.Input.ICommand replaceSelectRoutesToSubjects;
        /// <summary>
        /// Gets the replace selected command
        /// </summary>
        public System.Windows.Input.ICommand ReplaceSelectRoutesToSubjects
        {
            get { return this.replaceSelectRoutesToSubjects; }
            private set { this.replaceSelectRoutesToSubjects = value; }
        }

        private System.Windows.Input.ICommand unmakeSelectedRoutesToSubjects;
        /// <summary>
        /// Gets the unmake selected from command
        /// </summary>
        public System.Windows.Input.ICommand UnmakeSelectedRoutesToSubjects
        {
            get { return this.unmakeSelectedRoutesToSubjects; }
            private set { this.unmakeSelectedRoutesToSubjects = value; }
        }

        private System.Windows.Input.ICommand unmakeAllRoutesToSubjects;
        /// <summary>
        /// Gets the unmake everything from command
        /// </summary>
        public System.Windows.Input.ICommand UnmakeAllRoutesToSubjects
        {
            get { return this.unmakeAllRoutesToSubjects; }
            private set { this.unmakeAllRoutesToSubjects = value; }
        }

        private System.Windows.Input.ICommand unmakeAllRoutesToSelected;
        /// <summary>
        /// Gets the unmake selected command
        /// </summary>
        public System.Windows.Input.ICommand UnmakeAllRoutesToSelected
        {
            get { return this.unmakeAllRoutesToSelected; }
            private set { this.unmakeAllRoutesToSelected = value; }
        }

        /// <summary>
        /// Load the view model
        /// </summary>
        public override void Load()
        {
            // The base Load runs before the callback is registered. The registered
            // RoutingServiceCallback discards every message it receives.
            base.Load();

            this.FindMethodAndTestStream<RoutingServiceCallback>(new RoutingServiceCallback());
        }
    }
}
