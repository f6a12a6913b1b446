/*
 * Provides a red fader lock switch, saved in the show file, that is enabled only while a path is
 * assigned. When no path is assigned, the lock returns to false and input and output become
 * invalid. A second control follows the console's ShowQueryOnFocusFader LED. While that LED is on,
 * the lock is saved and cleared when a query starts from somewhere other than the master tile. The
 * saved lock is put back when the query ends.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class FocusFaderLockStateFunction : BoolGenericFunction
    {
        /// <summary>
        /// Last path data received. It is null when the value received was not a path.
        /// </summary>
        private RegularityRegularValueEventArgs currentSelectedPathData;

        /// <summary>
        /// Lock state saved at the start of a query and reapplied on unquery.
        /// </summary>
        private bool lockStateBeforeQuery;

        private bool showQueryOnFocusFader;

        /// <summary>
        /// Stored from the latest query, because the unquery handler receives no arguments and
        /// needs this to decide whether to skip.
        /// </summary>
        private bool queryFromMasterTile;

        public FocusFaderLockStateFunction(string name, AssignerRegularity regularity, int regular, int index,
            NetworkFunctionId assignedPathFunctionId, IHandlesQueryEvents queryEvents) : base(defaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, new[] {"Lock", "Fader Lock"}, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
            GenericAssignerFunction.SetBaseColour(LedColourType.Red);

            var selectedPath = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            selectedPath.DisplayChanged += AssignedPathDisplayChanged;
            Assigner.TheAssigner.AssignById(selectedPath, assignedPathFunctionId);
            
            var showQueryControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            showQueryControl.DisplayChanged += ShowQueryOnFadersChanged;
            Assigner.TheAssigner.AssignByName(showQueryControl, "ShowQueryOnFocusFader",
                AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            queryEvents.OnQueryEvent += OnQueryEventHandler;
            queryEvents.OnUnQueryEvent += OnUnQueryEventHandler;
        }
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        private void ShowQueryOnFadersChanged(object sender, ValueEventArgs e)
        {
            var ledEventArgs = e as LedValueEventArgs;
            if (ledEventArgs == null)
            {
                return;
            }

            // Any LED status other than Off turns the feature on.
            showQueryOnFocusFader = (ledEventArgs.LedStatus != LedStatus.Off);
        }

        private void OnQueryEventHandler(OnQueryInfo args)
        {
            // Recorded before any early return, so unquery still knows where the query came from.
            queryFromMasterTile = args.IsQueryFromMasterTile;

            if (!IsPathAssigned(currentSelectedPathData))
            {
                return;
            }

            if (!showQueryOnFocusFader)
            {
                return;
            }

            if (args.IsQueryFromMasterTile)
            {
                return;
            }

            // Only the first event of a query saves and clears the lock. Later update events in
            // the same query leave the saved state alone, so a second save cannot overwrite it
            // with false.
            if (!args.IsQueryUpdate)
            {
                lockStateBeforeQuery = CurrentBoolValue.BoolValue;
                SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
            }
        }

        private void OnUnQueryEventHandler()
        {
            if (!showQueryOnFocusFader)
            {
                return;
            }

            // Uses the same master tile check as the query handler, based on the value it stored.
            if (queryFromMasterTile)
            {
                return;
            }

            SetValue(lockStateBeforeQuery ? BoolValueEventArgs.True : BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
        }

        private bool IsPathAssigned(RegularityRegularValueEventArgs regularityRegular)
        {
            if (regularityRegular == null)
            {
                return false;
            }

            return regularityRegular.Regularity != 0;
        }

        private void AssignedPathDisplayChanged(object sender, ValueEventArgs e)
        {
            var regularityRegular = e as RegularityRegularValueEventArgs;
            // Stored before the check, so a value that is not a path clears the record to null.
            currentSelectedPathData = regularityRegular;

            if (IsPathAssigned(regularityRegular))
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.InputValid);
                GenericAssignerFunction.SetOutputValidity(OutputValidity.OutputValid);
            }
            else
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid);
                // The lock is forced back to false whenever the path is lost. A path with
                // regularity zero counts as unassigned.
                SetValue(defaultValue, false, FunctionNewValueOrigin.Unknown);
                GenericAssignerFunction.SetOutputValidity(OutputValidity.OutputInvalid);
            }
        }

        protected override void UpdateHardware()
        {
        }
    }
}
