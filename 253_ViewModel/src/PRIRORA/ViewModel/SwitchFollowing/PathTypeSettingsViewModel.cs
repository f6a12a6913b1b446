/*
 * Groups the following-state view models that share one PathsSpecifier. AddFollowingState creates
 * the pairs, and AddAssigners then creates a control for each pair and each regularity,
 * registering it with the shared Assigner. States added after an AddAssigners call get no controls
 * from that call. Dispose passes disposal on to every state.
 */
using System;
using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.SwitchFollowing
{
    public class PathTypeSettingsViewModel : UIFramework.ViewModel
    {
        private readonly PathsSpecifier _pathsSpecifier;
        /// <summary>
        /// The only writable list; outside code sees it through the read-only FollowingStates
        /// wrapper.
        /// </summary>
        private readonly ObservableCollection<FollowingStateViewModel> _followingState = new ObservableCollection<FollowingStateViewModel>();
        private ReadOnlyObservableCollection<FollowingStateViewModel> _comingScopes;

        public PathTypeSettingsViewModel(PathsSpecifier pathsSpecifier)
        {
            _pathsSpecifier = pathsSpecifier;
            // The wrapper reflects later additions made to _followingState.
            FollowingStates = new ReadOnlyObservableCollection<FollowingStateViewModel>(_followingState);
        }

        public ReadOnlyObservableCollection<FollowingStateViewModel> FollowingStates
        {
            get => _comingScopes;
            private set => _comingScopes = value;
        }
        public PathsSpecifier PathsSpecifier => _pathsSpecifier;

        internal void AddFollowingState(string functionName, string followFunctionName)
        {
            _followingState.Add(new FollowingStateViewModel(functionName, followFunctionName));
        }

        /// <summary>
        /// With two states and regularities [A, B], this makes four AddAssigners calls, with
        /// assigner true only for A, the first (primary) regularity. Invalid pairs return null and
        /// are not assigned.
        /// </summary>
        internal void AddAssigners(AssignerScope scope, AssignerFunctionLocation location)
        {
            foreach (FollowingStateViewModel ctrl in _followingState)
            {
                foreach (AssignerRegularity regularity in PathsSpecifier.Regularities)
                {
                    bool assigner = regularity == PathsSpecifier.PrimaryRegularity;
                    ControlId syncObject = ctrl.AddAssigners(regularity, scope, assigner);
                    if (syncObject != null)
                        AssignControl(syncObject, location);
                }
            }
        }

        /// <summary>
        /// The network function id reuses the control id's name, regularity, regular and index, and
        /// adds the location.
        /// </summary>
        private static void AssignControl(ControlId syncObject, AssignerFunctionLocation location)
        {
            AssignerLib.Assigner.TheAssigner.AssignById(
                syncObject,
                new NetworkFunctionId(syncObject.Name, syncObject.Regularity, syncObject.Regular, syncObject.Index, location)
            );
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (FollowingStates != null)
                    {
                        foreach (FollowingStateViewModel state in FollowingStates)
                            state.Dispose();

                        // Setting FollowingStates to null stops a second Dispose from disposing
                        // the states again.
                        FollowingStates = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
