using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectStore;

namespace AudioServer
{
    /// <summary>
    /// An enumerated parameter which needs dynamic resizing to fit the options string into an assigner page
    /// wherein the assigner becomes clear if the setting is changed from its original setting to another value.
    /// </summary>
    /// <typeparam name="T">The enumerated type</typeparam>
    internal class DeploymentQueue<T> : EnumGenericFunction<T>, AudioServer.ConfigDesigner
        where T : struct
    {
        /// <summary>
        /// A reference to the resource file's info object (input parameter)
        /// </summary>
        protected readonly SolutionSerializer resourceInfo;

        /// <summary>
        /// An EnumAssignerFunction that tells you if it has changed to a new setting
        /// </summary>
        public DeploymentQueue(string name,
            AssignerRegularity regularity, int track, int device, string[] legends,
            SolutionSerializer info,
            EnumValueEventArgs<T> initialValue,
            IEnumerable<T> functionsToUpdate = null)
            : base(initialValue, functionsToUpdate, false)
        {
            // Kept so UpdateHardware can read BatchBuildStream later.
            resourceInfo = info;

            // Stored with the snapshot, using the clean icon from the resource info.
            SetFunctions(new EnumGenericAssignerFunction<T>(name, regularity, track, device, legends, this),
                new SnapshotStorageGenericStorage(this, info.CleanIcon), new NoGenericGrouping(this));
        }

        #region Events
        /// <summary>
        /// Delegate called on Changed Event Occurrence
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// ChangedEvent of original value has occurred
        /// </summary>
        private void OnChanged()
        {
            // No copy of the delegate is taken before it is invoked.
            if (Changed != null) Changed(this, EventArgs.Empty);

        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Hides the base property and returns the bare enum value instead of the event-args
        /// wrapper.
        /// </summary>
        public T CurrentEnumValue
        {
            get { return base.CurrentEnumValue.EnumValue; }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Raises the changed event
        /// </summary>
        void ConfigDesigner.ListContextAndClonePane()
        {
           // Explicit interface implementation: Changed is raised here whatever the
           // BatchBuildStream flag says.
           this.OnChanged();
        }
        #endregion Methods

        #region Hardware Access Methods
        protected override void UpdateHardware()
        {
            // Changed is raised from a hardware update only while BatchBuildStream is set.
            if (resourceInfo.BatchBuildStream)
                OnChanged();
        }
        #endregion
    }
}
