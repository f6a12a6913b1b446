/*
 * An AssignableControlAttribute subclass that pairs a string with a GpiOutputParameterId.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.MadiBridge;

namespace MadiBridge.ViewModels
{
    internal class ComponentHelperRegistryTree : AssignableControlAttribute 
    {
        /// <summary>
        /// Both arguments go unchanged to the base constructor, with the id passed as object.
        /// </summary>
        public ComponentHelperRegistryTree(string urlList, GpiOutputParameterId cancelInitialized) : base(urlList,(object)cancelInitialized)
        {
        }
    }
}
