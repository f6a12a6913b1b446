using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.SystemResources;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer
{
    /// <summary>
    /// A function which works as an AssignerFunction as a master for loading
    /// a path preset or recall filter.
    /// </summary>
    internal class DockingPaneContext : GenericFunction
    {
        /// <summary>
        /// Our trace source.
        /// </summary>
        private static readonly SeverityTraceSource managerID = new SeverityTraceSource("PathPresetStoreRecallFilterFunction");

        #region Locally Used Variables

        /// <summary>
        /// The function which increases the value of the preset file (in the DSP).
        /// </summary>
        private readonly FormStream optionsID;

        #endregion

        #region Constructors & Finalisers

        /// <summary>
        /// Creates an instance of the DockingPaneContext class.
        /// </summary>
        /// <param name="name">The name of the function.</param>
        /// <param name="direction">The direction of the function.</param>
        /// <param name="deviceOffset">The DSP to which the function is connected.</param>
        /// <param name="function">The function to which the function is connected.</param>
        /// <param name="initialValue">The initial value of the function.</param>
        /// <param name="associatedPresetFunction">The function which increases the value of the preset file (in the DSP).</param>
        public DockingPaneContext(string name, AssignerRegularity direction, int deviceOffset, int function, ValueEventArgs initialValue, FormStream associatedPresetFunction)
            : base(initialValue, false) // Never a default.
        {
            // The trace text and source use the name PathPresetStoreRecallFilterFunction rather
            // than the class name, so log searches should use that.
            managerID.TraceEvent(TraceEventType.Verbose, 0, "Creating PathPresetStoreRecallFilterFunction");

            // May be null. UpdateHardware then only traces and forwards nothing.
            optionsID = associatedPresetFunction;

            // The one label shown on the console, passed as a single-element array.
            const string tableToUse = "PPFl";

            // Create an input creator by with which people can flexibly input things.
            GenericAssignerFunction optionsLockdownAssignerFunction =
                new BookmarkOptions(name, direction, deviceOffset, function, new [] {tableToUse}, this);

            // We make a shared file for persistent store.
            GenericStorage sharedStorage = new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType));

            // But we don't do any grouping.
            GenericGrouping newGrouping = new NoGenericGrouping(this);

            // Hook all the blocks together, then we're done.
            SetFunctions(optionsLockdownAssignerFunction, sharedStorage, newGrouping);
        }

        #endregion

        /// <summary>
        /// Updates the hardware parameters to match the currently stored settings.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The value is kept in show-file storage and never grouped. It only takes effect by
            // being forwarded to the preset function through IncreaseProject.
            managerID.TraceEvent(TraceEventType.Verbose, 0, "UpdateHardware called");

            // *** As a usability wrapper, we allow this function to be a clearer way to set a preset. ***
            optionsID?.IncreaseProject(CurrentValue);
        }
    }
}
