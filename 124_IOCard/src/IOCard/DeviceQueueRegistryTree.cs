/*
 * Keeps a device value that is offset by an optional parent value and is enabled only while that
 * value can be computed. After construction, RebuildStoreAndTestStream links the parent,
 * subscribes to its value and enabled-state events, and then re-evaluates the enabled state and
 * the cached value. ProcessNativeValue stores the raw ushort before passing it to the base class,
 * so later parent changes can replay the last value through the parent-adjusted conversion.
 */
using System;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// A devices queue
    /// </summary>
    public sealed class DeviceQueueRegistryTree : ConfigDesignerRegistryTree
    {
        #region Private Data Members
        /// <summary>
        /// Stays null until the first ProcessNativeValue call; whether it holds a value decides
        /// both enabling and replays.
        /// </summary>
        private ushort? urlSetAndcancelInitialized; // The NativeValue cache
        #endregion //Private Data Members
        #region Construction and Destruction
        internal DeviceQueueRegistryTree(NetworkTokenRegistryTree urlList, string cancelInitialized)
            : base(urlList, cancelInitialized)
        {
        }
        /// <summary>
        /// Each call adds another pair of subscriptions, and Dispose unsubscribes only from the
        /// parent held at that time.
        /// </summary>
        internal void RebuildStoreAndTestStream(FunctionTokenRegistryTree urlList)
        {
            parentQueryAndcancelInitialized = urlList;
            urlList.ValueUpdated += DeployPartitionAndTestStream;
            urlList.IsEnabledChanged += UpdateMethodAndTestStream;
            // With no cached value yet, these two calls only mark this node disabled.
            SearchActivatorAndTestStream();
            CheckActivatorAndTestStream();
        }
        private FunctionTokenRegistryTree parentQueryAndcancelInitialized;
        #endregion //Construction and Destruction
        #region Event Handlers
        /// <summary>
        /// A parent value change alters the offset added in ConvertNativeValueToFormattedValue, so
        /// the cached value is processed again.
        /// </summary>
        private void DeployPartitionAndTestStream(object urlList, ParameterValueEventArgs<double> cancelInitialized)
        {
            CheckActivatorAndTestStream();
        }
        private void UpdateMethodAndTestStream(object urlList, EventArgs cancelInitialized)
        {
            SearchActivatorAndTestStream();
        }
        #endregion //Event Handlers
        #region Methods
        // Enabled only if the parent is enabled (or absent) and we have a native value. If enabled, navigate.
        private void SearchActivatorAndTestStream()
        {
            FunctionTokenRegistryTree parent = parentQueryAndcancelInitialized;
            // For example, no parent and a cached value gives true, while a disabled parent gives
            // false even with a cached value.
            bool enabled = (parent == null || parent.IsEnabled) && urlSetAndcancelInitialized.HasValue;
            if(enabled)
            {
                Navigate();
            }
            base.IsEnabled = enabled;
        }

        /// <summary>
        /// Cache the given value.
        /// </summary>
        /// <param name="nativeValue"></param>
        /// <returns>true if the formatted value changed.</returns>
        public override bool ProcessNativeValue(ushort nativeValue)
        {
            // Only the first value changes enabling here; after that, enabling follows the
            // parent's IsEnabledChanged events.
            bool wasEmpty = !urlSetAndcancelInitialized.HasValue;
            urlSetAndcancelInitialized = nativeValue;
            bool changed = base.ProcessNativeValue(nativeValue);
            // When enabled, this calls Navigate, which processes the same value a second time; the
            // cache is no longer empty then, so the recursion stops there.
            if(wasEmpty)
            {
                SearchActivatorAndTestStream();
            }
            return changed;
        }

        /// <summary>
        /// Initiates a transaction to update this device
        /// </summary>
        /// <returns>True if a transaction was initiated.</returns>
        protected override bool Navigate()
        {
            return CheckActivatorAndTestStream();
        }
        //Called when the parent value changes
        private bool CheckActivatorAndTestStream()
        {
            // No transactions if we do not have our native value.
            // Update our value and notify any listeners.
            return urlSetAndcancelInitialized.HasValue && ProcessNativeValue(urlSetAndcancelInitialized.Value);
        }
        #endregion //Methods
        #region ConfigDesignerRegistryTree Implementation
        /// <summary>
        /// For example, if the base conversion gives 2.5 and the parent's FormattedValue is 10, the
        /// result is 12.5; a disabled parent makes the conversion fail.
        /// </summary>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            if(!base.ConvertNativeValueToFormattedValue(nativeValue, out formattedValue))
            {
                return false;
            }
            FunctionTokenRegistryTree parent = parentQueryAndcancelInitialized;
            if(parent != null)
            {
                if(!parent.IsEnabled)
                {
                    return false;
                }
                formattedValue += parent.FormattedValue;
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    FunctionTokenRegistryTree parent = parentQueryAndcancelInitialized;
                    if(parent != null)
                    {
                        // Unsubscribing keeps the parent from calling into this instance after
                        // disposal.
                        parentQueryAndcancelInitialized.ValueUpdated -= DeployPartitionAndTestStream;
                        parentQueryAndcancelInitialized.IsEnabledChanged -= UpdateMethodAndTestStream;
                        parentQueryAndcancelInitialized = null;
                    }
                }
            }
            finally
            {
                // Runs in finally so the base cleanup happens even if unsubscribing throws.
                base.Dispose(disposing);
            }
        }
        #endregion //ConfigDesignerRegistryTree Implementation
    }
}
