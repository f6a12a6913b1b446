/*
 * Enum selector function that keeps a lock-guarded set of which values of T may be chosen.
 * FormatNetwork and ListTeltanex add or remove a value. Each real change raises managerList with a
 * copy of the set and then recomputes whether the function is enabled. SearchPane accepts an
 * incoming enum only while it is in the set; otherwise the current value is kept. The function
 * goes disabled when the set is empty or when AllocateProject has set the null flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class ConfigResolverRegistryTree<T> : ReferenceContextRegistryTree<T> where T : struct
    {
        private readonly HashSet<T> _enabledEnums = new HashSet<T>();
        private readonly object _lockEnabledEnums = new object();
        /// <summary>
        /// When true, CleanEnable disables the function no matter how many values are enabled.
        /// </summary>
        private bool _enabledNull;
        /// <summary>
        /// Optional pair used by UpdateHardware; nothing is sent unless both were supplied to the
        /// constructor.
        /// </summary>
        private readonly DeploymentTokenRegistryTree _cmdVal;
        private readonly ValueEventArgs _initValEvArgs;

        /// <summary>
        /// Raised after every add or remove that changes the set. Handlers receive a copy, so later
        /// changes to the set don't alter what they hold.
        /// </summary>
        public EventHandler<XmlFileSettingsRegistryTree<T>> managerList;
        
        public ConfigResolverRegistryTree(string urlId, AssignerRegularity urlType, int moduleNo, int channel,
                                    string[] dgIds, T initEnum, DeploymentTokenRegistryTree cmdVal = null,
            ValueEventArgs initValEvArgs = null,
                                    BookmarkTokenRegistryTree linkedDataId = null) :
            base(new EnumValueEventArgs<T>(initEnum), null)
        {
            // Every value of T starts enabled, so a new selector accepts any choice until
            // ListTeltanex removes one.
            foreach (T value in Enum.GetValues(typeof(T)))
                this._enabledEnums.Add(value);

            this._cmdVal = cmdVal;
            this._initValEvArgs = initValEvArgs;

            // The front end is a FunctionTableRegistryTree. It passes out-of-range input to
            // linkedDataId when one is given.
            PrintFunction(new FunctionTableRegistryTree<T>(urlId, urlType, moduleNo, channel, dgIds, this, linkedDataId), 
                new CommandServiceRegistryTree(this), new ToolboxOptionsRegistryTree(this));
        }

        /// <summary>
        /// True when no value is enabled; read under the same lock that guards every change to the
        /// set.
        /// </summary>
        public bool ClearConnection
        {
            get
            {
                bool isLocked = false;
                bool retVal;

                try
                {
                    Monitor.Enter(this._lockEnabledEnums, ref isLocked);
                    retVal = (this._enabledEnums.Count == 0);
                }
                finally
                {
                    if (isLocked)
                        Monitor.Exit(this._lockEnabledEnums);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Stores the flag and reapplies the enable state at once, so AllocateProject(true)
        /// disables the function even while values remain enabled.
        /// </summary>
        public void AllocateProject(bool _enableNull)
        {
            this._enabledNull = _enableNull;
            CleanEnable();
        }

        public void FormatNetwork(T enumValue)
        {
            bool isLocked = false;

            try
            {
                Monitor.Enter(this._lockEnabledEnums, ref isLocked);
                // Adding a value that is already present does nothing and raises no event.
                if (!this._enabledEnums.Contains(enumValue))
                {
                    this._enabledEnums.Add(enumValue);
                    RaiseOnEnumEnabledChanged();
                }
            }
            finally
            {
                if (isLocked)
                    Monitor.Exit(this._lockEnabledEnums);
            }
        }

        public void ListTeltanex(T enumValue)
        {
            bool isLocked = false;

            try
            {
                Monitor.Enter(this._lockEnabledEnums, ref isLocked);
                // Removing a value that is not present does nothing. Example: with A and B
                // enabled, removing A raises the event with {B} and leaves the function enabled.
                // Removing B then raises it with an empty set and disables the function.
                if (this._enabledEnums.Contains(enumValue))
                {
                    this._enabledEnums.Remove(enumValue);
                    RaiseOnEnumEnabledChanged();
                }
            }
            finally
            {
                if (isLocked)
                    Monitor.Exit(this._lockEnabledEnums);
            }
        }

        public override ValueEventArgs SearchPane(ValueEventArgs originalValue)
        {
            // Input that is not an EnumValueEventArgs<T> is never accepted; the current value is
            // returned instead.
            EnumValueEventArgs<T> oValue = originalValue as EnumValueEventArgs<T>;

            ValueEventArgs retVal = this.CurrentValue;

            if (oValue != null)
            {
                bool isLocked = false;
                try
                {
                    Monitor.Enter(this._lockEnabledEnums, ref isLocked);
                    // A disabled enum value is rejected by returning CurrentValue, so the
                    // selection does not change.
                    if (this._enabledEnums.Contains(oValue.EnumValue))
                        retVal = oValue;
                }
                finally
                {
                    if (isLocked)
                        Monitor.Exit(this._lockEnabledEnums);
                }
            }

            return retVal;
        }

        protected override void UpdateHardware()
        {
            // Forwards the stored initial arguments to cmdVal with false, and only when both were
            // given in the constructor.
            if(this._cmdVal != null && this._initValEvArgs != null)
                this._cmdVal.ProcessForm(this._initValEvArgs, false);
        }

        /// <summary>
        /// Runs while the caller holds the lock, so event handlers also run under it. CleanEnable
        /// re-enters the lock through ClearConnection, which Monitor allows on the same thread.
        /// </summary>
        private void RaiseOnEnumEnabledChanged()
        {
            // HideConnection is called only while at least one value is still enabled.
            if (this._enabledEnums.Count != 0)
                HideConnection();

            HashSet<T> enumHashSet = new HashSet<T>(this._enabledEnums);

            // The handler is copied to a local, so a removal between the null check and the call
            // cannot lead to a null invocation.
            var evt = this.managerList;

            if (evt != null)
                evt(this, new XmlFileSettingsRegistryTree<T> { EnumHashSet = enumHashSet });

            CleanEnable();
        }

        private void CleanEnable()
        {
            // GenericAssignerFunction must be a DisableableAssignerFunction, otherwise the cast
            // throws InvalidCastException.
            bool enable = (!this._enabledNull && !this.ClearConnection);
            ((DisableableAssignerFunction)this.GenericAssignerFunction).SetEnable(enable ? FunctionEnableState.Enabled : FunctionEnableState.Disabled);
        }
    }
}
