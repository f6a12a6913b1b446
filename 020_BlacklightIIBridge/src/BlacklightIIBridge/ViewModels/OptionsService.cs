/*
 * Defines an AssignableControlAttribute subclass with no members of its own.
 */
using PRIRORA.BlacklightIIBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace BlacklightIIBridge.ViewModels
{
    class OptionsService : AssignableControlAttribute
    {
        /// <summary>
        /// Passes both arguments unchanged to the base constructor and checks neither of them here.
        /// </summary>
        public OptionsService(string activeManager, DeviceParameterId wrapperSet)
            : base(activeManager, wrapperSet)
        {
        }
    }
}
