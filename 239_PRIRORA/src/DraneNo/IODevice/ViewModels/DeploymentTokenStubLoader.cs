/*
 * Subclasses AssignableControlAttribute so that its identifier argument can only be a
 * TemperatureSensorParameterId; the constructor adds no logic and forwards both arguments
 * unchanged.
 */
namespace DraneNo.IODevice.ViewModels {
    using PRIRORA.UIFramework.Assigner.Annotations;
    using PRIRORA.DraneNo.JalveVik;
    
    internal sealed class DeploymentTokenStubLoader : AssignableControlAttribute {
        public DeploymentTokenStubLoader(string urlList, TemperatureSensorParameterId cancelInitialized) : base(urlList, cancelInitialized) {
        }
    }
}
