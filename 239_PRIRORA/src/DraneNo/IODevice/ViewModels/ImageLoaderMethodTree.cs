/*
 * Sealed attribute that forwards a string and a PsuParameterId to the AssignableControlAttribute
 * constructor, always supplying null for its third argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.DraneNo.JalveVik;

namespace DraneNo.IODevice.ViewModels
{
    #pragma warning disable CS1591
    internal sealed class ImageLoaderMethodTree : AssignableControlAttribute
    {
        public ImageLoaderMethodTree(string outputCollection, PsuParameterId childWrapper) : base(outputCollection, childWrapper, null)
        {
        }
    }
}
