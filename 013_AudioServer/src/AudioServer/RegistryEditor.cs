using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.CmdInterp;

using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// Implements a function capable of taking values of type TEnum.  Very
    /// similar to an EnumSettingsFunction but a different storage type
    /// </summary>
    /// <typeparam name="TEnum">The enumeration type</typeparam>
    internal class RegistryEditor<TEnum> : EnumGenericFunction<TEnum>,
        TextFileContext
        where TEnum : struct
    {
        /// <summary>
        /// Creates and initializes an instance of the RegistryEditor<TEnum>
        /// class.
        /// </summary>
        /// <param name="name">The name of this function</param>
        /// <param name="regularity">The regularity of this assigner</param>
        /// <param name="port">The port to use for communication.  Normally zero</param>
        /// <param name="slot">The interface slot for communication.  Normally zero</param>
        /// <param name="commandPath">The path in the Command Level system.  This
        /// is used for command DisplayAs</param>
        /// <param name="context">The container that the selected value
        /// should be read from when it's time to save it to a snapshot.</param>
        /// <param name="initialValue">The initial value of the setting</param>
        /// <param name="displayValues">If not null, the list of TEnum values to display for the setting instead 
        /// of all of the values of TEnum.</param>
        public RegistryEditor(string name, AssignerRegularity regularity, int port, int slot,
            string[] commandPath, AssemblyContext context,
            EnumValueEventArgs<TEnum> initialValue, IEnumerable<TEnum> displayValues = null)
            : base(initialValue, displayValues, false)
        {
            // The context is kept so that UpdateHardware can check it later; the snapshot storage
            // also takes its SearchBookmark now.
            keywordsCount = context;

            // Unlike StubManager, regularity, port and slot come from the caller, and storage is a
            // snapshot rather than a show file.
            SetFunctions(
                new EnumGenericAssignerFunction<TEnum>(
                    name, regularity, port, slot,
                    commandPath, this, DisplayAs.EnumValue),
                new SnapshotStorageGenericStorage(this, context.SearchBookmark),
                new NoGenericGrouping(this)
                );
        }

        /// <summary>
        /// The container to read the value from when it's time to save
        /// this value to a snapshot
        /// </summary>
        protected readonly AssemblyContext keywordsCount;

        /// <summary>
        /// Report to any listener that this class wants display created for it
        /// </summary>        
        public event EventHandler userDataAvailable;

        /// <summary>
        /// Fires the userDataAvailable event
        /// </summary>
        private void OnUserDataAvailable()
        {
            // Copying the delegate first keeps a handler removed between the check and the call
            // from causing a NullReferenceException.
            EventHandler temp = userDataAvailable;

            if (temp != null)
                temp(this, EventArgs.Empty);
        }



        /// <summary>
        /// Access the settings value
        /// </summary>
        public TEnum DetachServer
        {
            get
            {
                return CurrentEnumValue.EnumValue;
            }
        }

        /// <summary>
        /// This function gets called when it's time to show the user
        /// interface
        /// </summary>
        void TextFileContext.NavigateVector()
        {
            // Display is asked for here every time, while UpdateHardware asks only when the
            // context's FindToolbar is set.
            OnUserDataAvailable();
        }

        /// <summary>
        /// Performs the function's output
        /// </summary>
        protected override void UpdateHardware()
        {
            // When FindToolbar is false a value change raises nothing, so listeners must read
            // DetachServer themselves when display is next asked for.
            if (keywordsCount.FindToolbar)
            {
                OnUserDataAvailable();
            }
        }
    }
}
