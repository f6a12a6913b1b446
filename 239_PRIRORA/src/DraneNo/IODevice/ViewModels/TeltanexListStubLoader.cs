/*
 * Subclasses AssignableControlAttribute so that its identifier argument can only be a
 * PsuParameterId; the string and identifier pass unchanged to the base constructor.
 */
namespace DraneNo.IODevice.ViewModels {
    using PRIRORA.UIFramework.Assigner.Annotations;
    using PRIRORA.DraneNo.JalveVik;
    
    internal sealed class TeltanexListStubLoader : AssignableControlAttribute {
        public TeltanexListStubLoader(string urlList, PsuParameterId cancelInitialized) : base(urlList, cancelInitialized) {
        }
    }
}
