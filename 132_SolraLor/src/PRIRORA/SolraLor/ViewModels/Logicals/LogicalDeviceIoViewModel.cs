/*
 * Tracks whether every logical component of one Io domain has an aliased domain. The constructor
 * rejects non-Io domains, copies the components into an observable collection, subscribes to each
 * one's AliasedDomainChanged and computes IsComplete once. Every later alias change recomputes
 * IsComplete, which notifies listeners only when the value actually flips. Dispose reverses the
 * subscriptions, empties the collection and drops IsCompleteChanged subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Domains;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.ViewModels.Logicals {
    public class LogicalDeviceIoViewModel : ViewModel {
        /// <summary>
        ///     <see cref="EventHandler"/>.
        /// </summary>
        public event EventHandler IsCompleteChanged;

        internal LogicalDeviceIoViewModel(DomainViewModel ioDomain,
                                          IEnumerable<LogicalDeviceComponentViewModel> components) {
            PriroraAssert.Assert(ioDomain != null, "ioDomain != null");

            // The domain's runtime type is checked rather than the view model's, so any
            // DomainViewModel wrapping an Io is accepted.
            if (!(ioDomain.Domain is Io))
                throw new ArgumentException("Domain must be " + typeof(Io), "ioDomain");

            _ioDomain = ioDomain;

            // Only components present at construction are subscribed below; items added to
            // Components later do not trigger recomputation.
            Components = new ObservableCollection<LogicalDeviceComponentViewModel>(components);

            foreach (LogicalDeviceComponentViewModel logicalDeviceComponentVm in Components) {
                logicalDeviceComponentVm.AliasedDomainChanged += OnComponentAliasedDomainChanged;
            }

            UpdateCompleteState();
        }

        private void UpdateCompleteState() {
            // All returns true for an empty collection, so an Io with no components counts as
            // complete.
            IsComplete = Components.All(componentViewModel => componentViewModel.AliasedDomain != null);
        }

        public DomainViewModel IoDomain {
            get {
                return _ioDomain;
            }
        }

        public bool IsComplete {
            get {
                return _isComplete;
            }
            private set {
                // Returning on an unchanged value keeps repeated alias changes from raising
                // duplicate IsCompleteChanged and property notifications.
                if (_isComplete == value)
                    return;

                _isComplete = value;

                RaiseIsCompleteChanged();

                OnPropertyChanged("IsComplete");
            }
        }

        private void RaiseIsCompleteChanged() {
            EventHandler eventHandler = IsCompleteChanged;

            if (eventHandler != null) {
                eventHandler(this, EventArgs.Empty);
            }
        }

        public ObservableCollection<LogicalDeviceComponentViewModel> Components { get; private set; }

        private bool _isComplete;

        private readonly DomainViewModel _ioDomain;

        private void OnComponentAliasedDomainChanged(object sender, EventArgs e) {
            UpdateCompleteState();
        }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    var components = Components;
                    if (components != null) {
                        // Each handler is removed before Clear, because Clear alone would leave
                        // the components holding references back to this instance.
                        foreach (LogicalDeviceComponentViewModel logicalDeviceComponentVm in components) {
                            logicalDeviceComponentVm.AliasedDomainChanged -= OnComponentAliasedDomainChanged;
                        }

                        components.Clear();
                    }

                    IsCompleteChanged = null;
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
    }
}
