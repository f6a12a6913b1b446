/*
 * A bool switch, false by default and stored per console rather than in the showfile, that says
 * whether the project should store pending data. UpdateHardware raises
 * ProjectShouldStorePendingDataChanged, and subscribers read the new state from
 * ProjectShouldStorePendingData.
 */
using System;

using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Automation.GenericFunctions
{
    public class ProjectStorePendingDataFunction : BoolGenericFunction
    {
        private const bool DefaultValue = false;

        public ProjectStorePendingDataFunction(string functionName, AssignerRegularity regularity, int regular,
                                        int index, string[] legends)
            : base(BoolValueEventArgs.GetBoolValueEventArgs(false), false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(functionName, regularity, regular, index, legends, this), new ConsoleStorageGenericStorage(this), new NoGenericGrouping(this));
        }

        public event EventHandler ProjectShouldStorePendingDataChanged;

        private void OnProjectShouldStorePendingDataChanged()
        {
            ProjectShouldStorePendingDataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the current switch value each time, so it is correct inside the change event.
        /// </summary>
        public bool ProjectShouldStorePendingData { get { return CurrentBoolValue.BoolValue; } }

        protected override void UpdateHardware()
        {
            OnProjectShouldStorePendingDataChanged();
        }
    }
}
