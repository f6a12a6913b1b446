/*
 * Declares a sealed attribute whose only member is a constructor that passes a parent URI and a
 * FanParameterId to AssignableControlAttribute.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Models;
using PRIRORA.UIFramework.Assigner.Utilities;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class ImageInfoBookmarkConverter : AssignableControlAttribute
    {
        /// <summary>
        /// Only the FanParameterId type sets this apart from its sibling converters.
        /// </summary>
        public ImageInfoBookmarkConverter(
            string parentUri, FanParameterId cancelAvailable) :
            base(parentUri, cancelAvailable)
        {
        }
    }
}
