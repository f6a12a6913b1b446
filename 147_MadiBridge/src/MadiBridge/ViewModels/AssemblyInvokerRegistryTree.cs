/*
 * An AssignableControlAttribute subclass that pairs a string with a DeviceParameterId.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.MadiBridge;

namespace MadiBridge.ViewModels
{
    internal class AssemblyInvokerRegistryTree : AssignableControlAttribute 
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor, with the id passed as object.
        /// </summary>
        public AssemblyInvokerRegistryTree(string urlList, DeviceParameterId cancelInitialized) : base(urlList,(object)cancelInitialized)
        {
        }
    }
}
