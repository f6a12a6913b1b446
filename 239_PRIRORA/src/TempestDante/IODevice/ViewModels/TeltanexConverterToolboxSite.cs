/*
 * Attribute variant whose keyword argument is typed as a PsuParameterId.
 */
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class TeltanexConverterToolboxSite : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments pass unchanged to the base, and its third argument stays null.
        /// </summary>
        public TeltanexConverterToolboxSite(string queryHeader, PsuParameterId currentKeywords) : base(queryHeader, currentKeywords, null)
        {
        }
    }

}
