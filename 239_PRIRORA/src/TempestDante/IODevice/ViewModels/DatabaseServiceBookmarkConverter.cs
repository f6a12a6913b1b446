/*
 * Declares a sealed attribute whose only member is a constructor that passes a parent URI and a
 * TemperatureSensorParameterId to AssignableControlAttribute.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Models;
using PRIRORA.UIFramework.Assigner.Utilities;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class DatabaseServiceBookmarkConverter : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments reach the base constructor unchanged, with no checks here.
        /// </summary>
        public DatabaseServiceBookmarkConverter(
            string parentUri, TemperatureSensorParameterId cancelAvailable) :
            base(parentUri, cancelAvailable)
        {
        }
    }
}
