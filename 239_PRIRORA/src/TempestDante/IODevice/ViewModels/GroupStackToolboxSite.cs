/*
 * Attribute variant whose keyword argument is typed as a FanParameterId.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class GroupStackToolboxSite : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments pass unchanged to the base, and its third argument stays null.
        /// </summary>
        public GroupStackToolboxSite(string queryHeader, FanParameterId currentKeywords) : base(queryHeader, currentKeywords, null)
        {
        }
    }

}
