/*
 * Holds one process-wide set of editing state for logical devices: an editing-mode flag, the
 * signals being edited and a list of restricted domains. Each of the first two has a property that
 * raises its own change event only when the value really changes, so listeners can react to the
 * mode or signals switching. It also sends component alias replacements to the remote logicals
 * factory service without waiting for the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels.Logicals
{
    public class LogicalDevicesEditingStatusManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; with the default mode creates the single instance on first access in a
        /// thread-safe way.
        /// </summary>
        private static readonly Lazy<LogicalDevicesEditingStatusManager> _lazyInstance = new Lazy<LogicalDevicesEditingStatusManager>(() => new LogicalDevicesEditingStatusManager());

        public static LogicalDevicesEditingStatusManager Instance
        {
            get { return _lazyInstance.Value; }
        }

        /// <summary>
        /// The private constructor leaves Instance as the only way to get this manager.
        /// </summary>
        private LogicalDevicesEditingStatusManager()
        {
        }



        private bool _isEditingModeEnabled;

        public bool IsEditingModeEnabled
        {
            get { return _isEditingModeEnabled; }
            set
            {
                // Setting the same value again raises no event, so handlers never see a repeat of
                // the current state.
                if (value != _isEditingModeEnabled)
                {
                    _isEditingModeEnabled = value;
                    FireIsEditingModeEnabledChanged();
                }
            }
        }

        public event EventHandler<BoolValueEventArgs> IsEditingModeEnabledChanged;

        private void FireIsEditingModeEnabledChanged()
        {
            // Copying the delegate to a local means a handler unsubscribing on another thread
            // between the check and the call cannot cause a null invocation.
            var handler = IsEditingModeEnabledChanged;
            if (handler != null)
                handler(this, BoolValueEventArgs.GetBoolValueEventArgs(IsEditingModeEnabled));
        }



        private Signals _currentlyEditingSignals;

        public Signals CurrentlyEditingSignals
        {
            get { return _currentlyEditingSignals; }
            set
            {
                if (value != _currentlyEditingSignals)
                {
                    _currentlyEditingSignals = value;
                    FireCurrentlyEditingSignalsChanged();
                }
            }
        }

        public event EventHandler<EnumValueEventArgs<Signals>> CurrentlyEditingSignalsChanged;

        private void FireCurrentlyEditingSignalsChanged()
        {
            var handler = CurrentlyEditingSignalsChanged;
            if (handler != null)
                handler(this, EnumValueEventArgs<Signals>.GetEnumValueEventArgs(CurrentlyEditingSignals));
        }



        private readonly List<string> _restrictedDomains = new List<string>();

        public ReadOnlyCollection<string> RestrictedDomains
        {
            // AsReadOnly wraps the list without copying it, so callers cannot change it but do see
            // any later changes.
            get { return _restrictedDomains.AsReadOnly(); }
        }

        public event EventHandler<StringListValueEventArgs> RestrictedDomainListChanged;

        private void FireRestrictedDomainListChanged()
        {
            var handler = RestrictedDomainListChanged;
            if (handler != null)
                handler(this, new StringListValueEventArgs(_restrictedDomains));
        }


        public void UpdateLogicalDeviceComponent(LogicalDeviceComponentViewModel logicalComponentVm, DomainViewModel physicalDomainVm)
        {
            // Both view models must be non-null, since their addresses are read right below.
            PriroraAssert.Assert(logicalComponentVm != null, "logicalComponentVm != null");
            PriroraAssert.Assert(physicalDomainVm != null, "physicalDomainVm != null");

            // Both addresses are read now, so the asynchronous call uses the values from this
            // moment.
            var logicalDomainAddress = logicalComponentVm.LogicalComponent.Domain.Address;
            var physicalDomainAddress = physicalDomainVm.Domain.Address;

            Imports.Instance.AccessServiceAsync<Remote.Logicals.ILogicalsFactoryService>(
              (service) =>
              {
                  // The service is asked to make the logical component at the first address an
                  // alias of the physical domain at the second.
                  service.ReplaceLogicalComponentAlias(logicalDomainAddress, physicalDomainAddress);
              }
            );
        }
    }
}
