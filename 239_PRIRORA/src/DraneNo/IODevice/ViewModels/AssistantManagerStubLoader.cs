/*
 * Subclasses AssignableControlAttribute so that its identifier argument can only be a
 * FanParameterId; the constructor hands both arguments straight to the base.
 */
namespace DraneNo.IODevice.ViewModels {
    using PRIRORA.UIFramework.Assigner.Annotations;
    using PRIRORA.DraneNo.JalveVik;
    
    internal sealed class AssistantManagerStubLoader : AssignableControlAttribute {
        public AssistantManagerStubLoader(string urlList, FanParameterId cancelInitialized) : base(urlList, cancelInitialized) {
        }
    }
}
