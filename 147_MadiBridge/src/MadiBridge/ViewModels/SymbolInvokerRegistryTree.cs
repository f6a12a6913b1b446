/*
 * An AssignableControlAttribute subclass that pairs a string with a GpiInputParameterId.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.MadiBridge;

namespace MadiBridge.ViewModels
{
    internal class SymbolInvokerRegistryTree : AssignableControlAttribute 
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor, with the id passed as object.
        /// </summary>
        public SymbolInvokerRegistryTree(string urlList, GpiInputParameterId cancelInitialized) : base(urlList,(object)cancelInitialized)
        {
        }
    }
}
