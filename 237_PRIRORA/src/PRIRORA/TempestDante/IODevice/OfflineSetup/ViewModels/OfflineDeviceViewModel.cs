/*
 * Wraps an offline device record as a remote-device view model, copying its uid and link flags and
 * handing its host and capabilities to the base class's UpdateFromHost. The link flags raise
 * change notifications only when their value actually changes. UpdateFromOfflineDevice copies the
 * link flags only from a device with the same uid, but applies host and capabilities from any
 * device.
 */
using System;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels {
    public class OfflineDeviceViewModel : RemoteDeviceViewModel {
        private UInt16 uidSetting;
        private Boolean hasEverLinked;
        private Boolean isLinked;

        public OfflineDeviceViewModel(OfflineDevice device, PRIRORA.SolraLor.Domains.Host host) : base(host) {
            Uid = device.Uid;
            HasEverLinked = device.HasEverLinked;
            IsLinked = device.IsLinked;
            UpdateFromHost(host, device.Capabilities);
        }

        #region Properties

        public UInt16 Uid {
            get => uidSetting;

            // No change notification is raised here because the constructor is the only place that
            // sets Uid.
            private set => uidSetting = value;
        }
        public Boolean HasEverLinked {
            get => hasEverLinked;
            private set {
                if (value != hasEverLinked) {
                    hasEverLinked = value;
                    OnPropertyChanged(nameof(HasEverLinked));
                }
            }
        }
        public Boolean IsLinked {
            get => isLinked;
            private set {
                if (value != isLinked) {
                    isLinked = value;
                    OnPropertyChanged(nameof(IsLinked));
                }
            }
        }

        #endregion
        #region Methods

        public void UpdateFromOfflineDevice(OfflineDevice device, SolraLor.Domains.Host host) {
            // For a device whose uid differs, both link flags keep their old values and raise no
            // notification.
            if (device.Uid == Uid) {
                HasEverLinked = device.HasEverLinked;
                IsLinked = device.IsLinked;
            }
            UpdateFromHost(host, device.Capabilities);
        }

        #endregion
    }
}
