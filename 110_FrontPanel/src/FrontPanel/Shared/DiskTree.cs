/*
 * An enum-valued panel function that accepts only the values currently held in a set, and enables
 * or disables itself from that set and an ALL-button flag. The set starts with every TEnum value.
 * RemoveDisk and BuildXmlFile add or drop one value under a lock, and only a real change calls
 * OnSelectionChanged. That method raises lockHandle with a snapshot copy and recomputes the enable
 * state. JoinCommand filters incoming values against the same set and falls back to the current
 * value.
 */
namespace FrontPanel.Shared
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    public class DiskTree<TEnum> : FormHelper<TEnum>
        where TEnum : struct
    {
        private bool allButtonState;
        /// <summary>
        /// Raised on each effective change to the set. The argument is a copy, so later changes do
        /// not alter what a subscriber received.
        /// </summary>
        public EventHandler<QueueResolver<TEnum>> lockHandle;
        private readonly IconDesigner updateTarget;
        private readonly ValueEventArgs updateValue;
        /// <summary>
        /// Guards acceptedValues. Monitor is reentrant, so ListResource can take the lock again on
        /// a thread that already holds it inside OnSelectionChanged.
        /// </summary>
        private readonly object syncLock = new object();
        /// <summary>
        /// Starts with every TEnum value. For example, for an enum with values A, B and C it holds
        /// {A, B, C} until an item is dropped.
        /// </summary>
        private readonly HashSet<TEnum> acceptedValues = new HashSet<TEnum>();

        public DiskTree(string beaconId, AssignerRegularity controlId, int functionId, int workspacePosition, string[] layoutDefaultOutputs,
            TEnum defaultState, IconDesigner root = null, ValueEventArgs defaultContent = null,
            ContextAttribute configuration = null)
            : base(new EnumValueEventArgs<TEnum>(defaultState), null)
        {
            foreach (TEnum val in Enum.GetValues(typeof(TEnum)))
            {
                acceptedValues.Add(val);
            }

            updateTarget = root;
            updateValue = defaultContent;

            ReduceDatabase
            (
                new PageLoader<TEnum>
                (
                    beaconId,
                    controlId,
                    functionId,
                    workspacePosition,
                    layoutDefaultOutputs,
                    this,
                    configuration
                ),
                new StubStack(this),
                new DeploymentScope(this)
            );
        }

        /// <summary>
        /// Query if no one is checked
        /// </summary>
        public bool ListResource
        {
            // True only once every value has been dropped from the set.
            get
            {
                bool lockTaken = false;
                bool checkedCollection;

                try
                {
                    Monitor.Enter(syncLock, ref lockTaken);
                    checkedCollection = acceptedValues.Count == 0;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncLock);
                    }
                }

                return checkedCollection;
            }
        }

        /// <summary>
        /// Set the state of the ALL button
        /// </summary>
        public void JoinLine(bool all)
        {
            // Stored without the lock, and the enable state is recomputed at once, so the flag
            // takes effect without waiting for a set change.
            allButtonState = all;

            UpdateEnableState();
        }

        /// <summary>
        /// Remove a item (unchecked)
        /// </summary>
        public void RemoveDisk(TEnum enumItem)
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(syncLock, ref lockTaken);

                // Adding a value that is already present changes nothing and raises no event.
                if (!acceptedValues.Contains(enumItem))
                {
                    acceptedValues.Add(enumItem);

                    OnSelectionChanged();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncLock);
                }
            }
        }

        /// <summary>
        /// Add a item (checked)
        /// </summary>
        public void BuildXmlFile(TEnum enumItem)
        {
            bool lockTaken = false;

            try
            {
                Monitor.Enter(syncLock, ref lockTaken);

                // For example, with {A, B, C}, BuildXmlFile(B) leaves {A, C} and raises one event;
                // a second call for B does nothing.
                if (acceptedValues.Contains(enumItem))
                {
                    acceptedValues.Remove(enumItem);

                    OnSelectionChanged();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncLock);
                }
            }
        }

        /// <summary>
        /// Returns the incoming value only when it is a TEnum value still in the set, and otherwise
        /// returns CurrentValue. For example, after B is dropped, an incoming B yields
        /// CurrentValue.
        /// </summary>
        public override ValueEventArgs JoinCommand(ValueEventArgs currentValue)
        {
            var enumValueArgs = currentValue as EnumValueEventArgs<TEnum>;

            ValueEventArgs newValue = CurrentValue;

            if (enumValueArgs != null)
            {
                bool lockTaken = false;

                try
                {
                    Monitor.Enter(syncLock, ref lockTaken);

                    if (acceptedValues.Contains(enumValueArgs.EnumValue))
                    {
                        newValue = enumValueArgs;
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncLock);
                    }
                }
            }

            return newValue;
        }

        protected override void UpdateHardware()
        {
            // Does nothing unless the constructor was given both the optional target and its
            // value.
            if ((updateTarget != null) && (updateValue != null))
            {
                updateTarget.DisposeContext(updateValue, false);
            }
        }

        /// <summary>
        /// Always called with syncLock held, so lockHandle subscribers run inside the lock.
        /// </summary>
        private void OnSelectionChanged()
        {
            bool noneSelected = acceptedValues.Count == 0;

            // QuoteMethod runs only while at least one value remains in the set.
            if (!noneSelected)
            {
                QuoteMethod();
            }

            var copiedHash = new HashSet<TEnum>(acceptedValues);

            EventHandler<QueueResolver<TEnum>> changedEvent = lockHandle;

            if (changedEvent != null)
            {
                changedEvent(this, new QueueResolver<TEnum>(){EnumHashSet = copiedHash});
            }

            UpdateEnableState();
        }

        private void UpdateEnableState()
        {
            // The function is enabled when the ALL flag is set or the set is empty, and disabled
            // otherwise. The cast throws InvalidCastException if the underlying function is not a
            // DisableableAssignerFunction.
            bool enable = allButtonState || ListResource;

            ((PRIRORA.AssignerLib.DisableableAssignerFunction)GenericAssignerFunction).SetEnable(enable ? PRIRORA.AssignerLib.FunctionEnableState.Enabled : PRIRORA.AssignerLib.FunctionEnableState.Disabled);
        }
    }
}
