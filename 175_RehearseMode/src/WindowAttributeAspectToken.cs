namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>An attribute token.</summary>
    internal sealed class WindowAttributeAspectToken : IDisposable
    {
        /// <summary>The database token.</summary>
        private readonly DatabaseTokenAspectToken activeFont = new DatabaseTokenAspectToken();

        /// <summary>The query ID.</summary>
        private readonly ControlAspectToken queryID;

        /// <summary>The session cache.</summary>
        private readonly FileStackAspectToken sessionCache = new FileStackAspectToken();

        /// <summary>The URI handle.</summary>
        private readonly ActionSetAspectToken uriHandle;

        /// <summary>The path cache.</summary>
        private readonly DeploymentStreamAspectToken pathCache;

        /// <summary>The <see cref="IEnumerator{T}"/> in use by this <see cref="WindowAttributeAspectToken"/>.</summary>
        private IEnumerator<ViewResolverAspectToken> uriCache;

        /// <summary>Initializes a new instance of the WindowAttributeAspectToken class.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <param name="activeFont">The active font.</param>
        internal WindowAttributeAspectToken(ControlAspectToken queryID, DeploymentStreamAspectToken activeFont)
        {
            // The enumerator is created before any regularity is configured, because ShowDevice
            // advances it for every path it sets up.
            this.queryID = queryID;
            pathCache = activeFont;
            RehearsalSlotsEnumerator = ViewResolverAspectToken.SortPlugin.GetEnumerator();
            uriHandle = new ActionSetAspectToken(UncheckAction.UncheckAction.GetEnumerator());

            // Regularities are configured in source order, and the first one that fails stops the
            // loop, so later regularities are left without paths.
            foreach (var e in queryID.SortPlugin.ReduceSelection)
            if (!UncheckRegistry(e))
            {
                break;
            }
        }

        /// <summary>Gets or sets the rehearsal slots enumerator.</summary>
        /// <value>The rehearsal slots enumerator.</value>
        private IEnumerator<ViewResolverAspectToken> RehearsalSlotsEnumerator
        {
            get { return uriCache; }

            set { uriCache = value; }
        }

        /// <summary>Gets the session cache.</summary>
        /// <value>The session cache.</value>
        public FileStackAspectToken UncheckAction
        {
            get { return sessionCache; }
        }

        /// <summary>Gets the exit XML file.</summary>
        /// <value>The exit XML file.</value>
        public DatabaseTokenAspectToken ExitXmlFile
        {
            get { return activeFont; }
        }

        /// <summary>Gets the URI handle.</summary>
        /// <value>The URI handle.</value>
        public ActionSetAspectToken SearchComponent
        {
            get { return uriHandle; }
        }

        /// <summary>Configures the paths of a regularity.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <returns>A bool.</returns>
        private bool UncheckRegistry(AssignerRegularity queryID)
        {
            // The Start trace is paired with the Stop trace in the finally block, so every call
            // logs both, even when it throws.
            EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", queryID);

            try
            {
                var f = new
                            {
                                queryID = queryID,

                                f1 = ((Func<int, CommandTreeAspectToken>)(e => new CommandTreeAspectToken { Regularity = queryID, Regular = e }))
                            };

                // With nothing in the session cache's BatchBuildTemplate, no regularity can be
                // configured, so this returns false and the constructor loop stops.
                if (!UncheckAction.BatchBuildTemplate.Any())
                {
                    return false;
                }

                // The sub-host address is looked up once per regularity and shared by every route
                // built below.
                var e1 = this.queryID.SortPlugin.PublishClient(f.queryID);

                if (e1 == null)
                {
                    // A regularity with no sub-host throws instead of returning false, so the
                    // exception leaves the constructor and no instance is created.
                    throw new ArgumentException("No sub-host", "regularity");
                }

                var f2 = new
                             {
                                 e1 = e1.Address,

                                 f1 = f
                             };

                // All stops at the first route that returns false, so the routes after it get no
                // path.
                return this.queryID.SortPlugin.BatchBuildTemplate(f.queryID).Select(f.f1).All(e => ShowDevice(f2.e1, e));
            }
            finally
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", queryID);
            }
        }

        /// <summary>Configure paths of route.</summary>
        /// <param name="queryID">The query ID.</param>
        /// <param name="activeFont">The active font.</param>
        /// <returns>A bool.</returns>
        private bool ShowDevice(Address queryID, CommandTreeAspectToken activeFont)
        {
            // The route's Regular value is cast to ushort to form the nested address; a value
            // above 65535 wraps in an unchecked context.
            var sd = queryID.CreateNested((ushort)(activeFont).Regular, default(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle));

            var e = EmulatorListAspectToken.SearchComponent.GetDomain(sd);

            if (e == null)
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Verbose, 0, "ConfigurePath: {0} maps to no domain.", activeFont);
                // A route that maps to no domain is skipped but still counts as success, so it
                // uses no rehearsal slot.
                return true;
            }

            EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Verbose, 0, "ConfigurePath: {0} mapped to \"{1}\".", activeFont, e);

            // Each mapped route uses exactly one slot; once the slots run out, this and every
            // later call returns false.
            if (!RehearsalSlotsEnumerator.MoveNext())
            {
                EmulatorListAspectToken.activeFont.TraceEvent(TraceEventType.Information, 0, "ConfigurePath: exhausted resources at {0}.", activeFont);
                return false;
            }

            // The slot is already taken from the enumerator here, so a failure at this point uses
            // up that slot without recording it anywhere.
            if (!SearchComponent.ShowDevice(e))
            {
                return false;
            }

            // The slot is handed to the session cache, the route to ExitXmlFile, and the
            // slot-to-route pair to the path cache, in that order, only once every check has
            // passed.
            UncheckAction.SearchComponent(RehearsalSlotsEnumerator.Current);
            ExitXmlFile.ReduceSelection(activeFont);
            pathCache.PublishClient(RehearsalSlotsEnumerator.Current, activeFont);
            return true;
        }

        /// <summary>Finalises an instance of the <see cref="WindowAttributeAspectToken"/> class.</summary>
        ~WindowAttributeAspectToken()
        {
            // Called from the finalizer with false, which does nothing, so the enumerator is
            // released only through Dispose.
            SaveStub(false);
        }

        #region Implementation of IDisposable

        /// <summary>Disposes the state of this <see cref="WindowAttributeAspectToken"/>.</summary>
        public void Dispose()
        {
            SaveStub(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Disposes the state of this <see cref="WindowAttributeAspectToken"/>.</summary>
        /// <param name="queryID">The query ID.</param>
        private void SaveStub(bool queryID)
        {
            // Only an explicit Dispose clears the enumerator; the finalizer path returns here.
            if (!queryID)
            {
                return;
            }

            RehearsalSlotsEnumerator = null;
        }
        #endregion
    }
}
