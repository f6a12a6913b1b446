/*
 * Declares a sealed attribute whose only member is a constructor that passes a parent URI and a
 * PsuParameterId to AssignableControlAttribute.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Models;
using PRIRORA.UIFramework.Assigner.Utilities;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class StoreDesignerBookmarkConverter : AssignableControlAttribute
    {
        /// <summary>
        /// Arguments reach the base constructor unchanged, and no state is kept here.
        /// </summary>
        public StoreDesignerBookmarkConverter(
            string parentUri, PsuParameterId cancelAvailable) :
            base(parentUri, cancelAvailable)
        {
        }
    }
}
