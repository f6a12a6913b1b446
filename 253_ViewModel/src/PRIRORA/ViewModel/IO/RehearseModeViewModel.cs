/*
 * Holds two integer list view models, ValidRecorderNumbers and AvailableRecorderNumbers, that live
 * in static fields. The static constructor creates them once, and every instance shares them.
 * LoadInScope builds assigner controls for both lists by name. It then binds each list to a
 * per-console network function on the audio server that has the same name.
 */
namespace PRIRORA.ViewModel.IO
{
    using System.Collections.Generic;

    using UIFramework.Assigner;

    using NetworkTypes;

    public class RehearseModeViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Static, so a call to LoadInScope on any instance sets it for the whole process.
        /// </summary>
        private static bool _loadedInScope;

        private static IntListViewModel _validRecorderNumbers;

        private static IntListViewModel _availableRecorderNumbers;

        /// <summary>
        /// Runs before any instance or static member is used, so both properties return a list
        /// object from the first access.
        /// </summary>
        static RehearseModeViewModel()
        {
            ValidRecorderNumbers = new IntListViewModel();
            AvailableRecorderNumbers = new IntListViewModel();
        }

        public RehearseModeViewModel()
        {
        }

        public void LoadInScope(AssignerScope scope)
        {
            // The keys are the shared static lists. Calls from separate instances therefore build
            // controls against the same two objects.
            scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                    { ValidRecorderNumbers, "ValidRecorderNumbers" },
                    { AvailableRecorderNumbers, "AvailableRecorderNumbers" }
            });

            ValidRecorderNumbers.AssignControlToFunction(new NetworkFunctionId(
                "ValidRecorderNumbers",
                AssignerRegularity.PerConsole,
                0, 0,
                AssignerFunctionLocation.AudioServer));

            AvailableRecorderNumbers.AssignControlToFunction(new NetworkFunctionId(
                "AvailableRecorderNumbers",
                AssignerRegularity.PerConsole,
                0, 0,
                AssignerFunctionLocation.AudioServer));

            _loadedInScope = true;
        }

        public static IntListViewModel ValidRecorderNumbers
        {
            get { return _validRecorderNumbers; }
            private set  { _validRecorderNumbers = value; }
        }

        public static IntListViewModel AvailableRecorderNumbers
        {
            get { return _availableRecorderNumbers; }
            private set { _availableRecorderNumbers = value; }
        }
    }
}
