/*
 * Declares the view model for Generic-classified devices and marks its Regular property as the
 * scope's regular specifier.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.GenericDanteDevice.ViewModels
{
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    [ScopeNamePrefix("NetIoGeneric.")]
    [DeviceClassification("Generic", false)]
    public class GenericDanteDeviceViewModel:DanteDeviceViewModel
        {
        public GenericDanteDeviceViewModel()
            {
            }

        [ScopeRegularSpecifierProperty]
        public int Regular => Index + 1;
        }
    }
