/*
 * Attribute variant whose keyword argument is typed as a TemperatureSensorParameterId.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class ActivityTypeToolboxSite : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments pass unchanged to the base, and its third argument stays null.
        /// </summary>
        public ActivityTypeToolboxSite(string queryHeader, TemperatureSensorParameterId currentKeywords) : base(queryHeader, currentKeywords, null)
        {
        }
    }

}
