/*
 * Models a BLII Bridge device as a Dante device view model with two PSU child view models, exposed
 * read-only for assignment. It also reports a one-based regular number derived from Index.
 */
using System;
using System.Collections.ObjectModel;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.BlacklightIIBridge.ViewModels
{
    [DeviceClassification("BLII Bridge", false)]
    [ScopeNamePrefix("NetIoBLIIBridge.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class BLIIBridgeViewModel : DanteDeviceViewModel, IHasPsus
    {
        private readonly ReadOnlyObservableCollection<PsuViewModel> psus;

        public BLIIBridgeViewModel()
        {
            // The field is assigned inside the call, so the collection registered as children is
            // the same one Psus returns.
            AddChildren(psus = BuildCollection(2, i => new PsuViewModel() { Number = i }));
        }

        [ScopeRegularSpecifierProperty]
        public int Regular
        {
            // Converts the zero-based Index to one-based: Index 0 gives 1, Index 3 gives 4.
            get { return Index + 1; }
        }

        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus
        {
            get { return psus; }
        }
    }
}
