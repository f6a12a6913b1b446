/*
 * Defines the view model for an XL Bridge device, scoped per remote IO device with the
 * "NetIoXLBridge." prefix. It holds two PSU child view models and exposes a one-based regular
 * number.
 */
using System.Collections.ObjectModel;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.TempestDante.IODevice.ViewModels;

using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.XLightBridge.ViewModels
{
    [DeviceClassification("XL Bridge")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("NetIoXLBridge.")]
    public class XLightBridgeViewModel : DanteDeviceViewModel, IHasPsus
    {
        public XLightBridgeViewModel()
        {
            // Psus is assigned inside the argument, so the property is set before AddChildren
            // receives the collection; each PsuViewModel's Number is the token passed to the
            // lambda.
            AddChildren(Psus = BuildCollection(2, nameToken=>new PsuViewModel{ Number=nameToken}));
        }

        /// <summary>
        /// Shifts Index up by one: Index 0 gives 1, Index 2 gives 3.
        /// </summary>
        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;

        #region PSUs

        [AssignableComponent("PSUs")]
        public ReadOnlyObservableCollection<PsuViewModel> Psus { get; }

        #endregion
    }
}
