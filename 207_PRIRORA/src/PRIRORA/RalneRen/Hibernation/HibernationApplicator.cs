/*
 * Listens for the per-console hibernation state and passes each new state to every registered
 * hibernator. The constructor ties an event control to the network hibernation state function.
 * Each DisplayChanged event first stores the state, then calls SetHibernation on a snapshot of the
 * registered hibernators. The lock guards only the registration list; the stored state is written
 * and read without it.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using Options;

namespace PRIRORA.RalneRen.Hibernation
{
    /// <summary>
    /// Passes the hibernation state on to every registered hibernator.
    /// </summary>
    public class HibernationApplicator
    {
        private static readonly PRIRORA.Severity.SeverityTraceSource TraceSource = new PRIRORA.Severity.SeverityTraceSource("HibernationApplicator");
        
        private readonly List<IHibernates> hibernatorReferences = new List<IHibernates>();

        private readonly object syncObject = new object();
        
        private HibernationState currentlyActiveMode;

        public HibernationApplicator()
        {
            // Control room core builds read the state function locally; all other builds read it
            // from the control surface.
            var assignerLocation = Options.Options.IsControlRoomCoreFamily ? AssignerFunctionLocation.Here : AssignerFunctionLocation.ControlSurface;
            var eventEnum = new EventAssignerControl("HibernationStateCtrl", AssignerRegularity.PerConsole, 0, 0);
            eventEnum.DisplayChanged += HibernationStateUpdated;
            Assigner.TheAssigner.AssignById(eventEnum, new NetworkFunctionId("InputManager.HibernationState.State", AssignerRegularity.PerConsole, 0, 0, location: assignerLocation));
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Created HibernationApplicator");
        }

        public void RegisterHibernator(IHibernates hibernator)
        {
            lock (syncObject)
            {
                // Duplicates are not checked, so a hibernator registered twice receives each state
                // twice.
                hibernatorReferences.Add(hibernator);
            }
        }

        private void HibernationStateUpdated(object sender, ValueEventArgs e)
        {
            var hibernationEvent = e as EnumValueEventArgs<HibernationState>;
            // Arguments of any other type are logged and dropped, and the previously stored state
            // is kept.
            if (hibernationEvent == null)
            {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Invalid hibernation state args");
                return;
            }
            
            // Stored before the snapshot so that ApplyCurrentHibernationState, called for a late
            // registrant, returns the newest state.
            currentlyActiveMode = hibernationEvent.EnumValue;

            IHibernates[] registeredInterfaces;

            lock (syncObject)
            {
                // Copying under the lock lets the callbacks run outside it. A hibernator
                // registered during the loop is not called until the next update.
                registeredInterfaces = hibernatorReferences.ToArray();
            }

            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Applying hibernation state {0}", currentlyActiveMode);

            // Apply the current state after we've unlocked
            foreach (var activatorInterface in registeredInterfaces)
            {
                ApplyCurrentHibernationState(activatorInterface);
            }
        }

        /// <summary>
        /// Can bring a newly registered hibernator up to date. Before the first event it passes the
        /// enum's default value.
        /// </summary>
        public void ApplyCurrentHibernationState(IHibernates hibernator)
        {
            hibernator.SetHibernation(currentlyActiveMode);
        }
    }
}
