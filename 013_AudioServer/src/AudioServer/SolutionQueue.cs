using System;
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A generic function with an enumerated value that is saved and recalled with snapshots.
    /// Raises the <see cref="category"/> event when its view is to be cleared.
    /// </summary>
    class SolutionQueue<T> : EnumGenericFunction<T>, TemplateManager where T : struct
    {
        protected readonly PathOptions dataInstance;

        /// <summary>
        /// Creates the function with an enumerated assigner, snapshot storage and no grouping.
        /// </summary>
        /// <param name="name">The name of the assigner function</param>
        /// <param name="regularity">The regularity of the assigner</param>
        /// <param name="index">The assigner index</param>
        /// <param name="subIndex">The assigner sub-index</param>
        /// <param name="legends">The legends of the enumerated values</param>
        /// <param name="options">The path options, which also give the snapshot section</param>
        /// <param name="defaultValue">The default value</param>
        /// <param name="allowedValues">The values that may be chosen</param>
        public SolutionQueue(string name, AssignerRegularity regularity, int index, int subIndex, string[] legends, PathOptions options, EnumValueEventArgs<T> defaultValue, IEnumerable<T> allowedValues = null)
            : base(defaultValue, allowedValues, false)
        {
            // The options are kept because UpdateHardware reads AttachStore on each change, not
            // only at construction.
            dataInstance = options;
// The snapshot section comes from the options, so functions built with the same options share one
// section.
base.SetFunctions(
    new EnumGenericAssignerFunction<T>(name, regularity, index, subIndex, legends, this), // Initializes an enumerated assigner
    new SnapshotStorageGenericStorage(this, options.AutoSection), // Sets the storage method for the generic function
    new NoGenericGrouping(this)); // Ensures no groups are saved
        }

        /// <summary>
        /// Occurs when the view is to be cleared.
        /// </summary>
        public event EventHandler category;

        // Invokes the 'category' event to request that the existing user interface is removed
        private void ClearView()
        {
            // The handler is copied to a local first so that a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            var handler = category;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Retrieves the current value of the function
        /// </summary>
        public T SelectPackage => CurrentEnumValue.EnumValue;


        /// <summary>
        /// An explicit interface implementation, so the view can be cleared on request through
        /// TemplateManager whatever AttachStore says.
        /// </summary>
        void TemplateManager.CleanWindow()
        {
            ClearView();
        }

        /// <summary>
        /// Clears the view when the path options ask for it.
        /// </summary>
        protected override void UpdateHardware()
        {
            // A value change clears the view only while AttachStore is true; otherwise nothing is
            // done.
            if (dataInstance.AttachStore)
            {
ClearView();
            }
        }
    }
}
