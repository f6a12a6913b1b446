/*
 * Declares three attributes derived from AssignableControlAttribute that differ only in the
 * parameter id type they accept, each passing its category and id to the base constructor with
 * null as the third argument.
 */
using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    #region Template Collections

    internal class TemplateCollectionActivityService : AssignableControlAttribute
    {
        public TemplateCollectionActivityService(string category, DeviceParameterId parameterId)
            : base(category, parameterId, null)
        {
        }
    }

    #endregion

    #region Process Context

    internal class ProcessContextActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The GpiInputParameterId parameter type means only GPI input ids can be passed to this
        /// attribute.
        /// </summary>
        public ProcessContextActivityService(string category, GpiInputParameterId parameterId)
            : base(category, parameterId, null)
        {
        }
    }

    #endregion

    #region Menu Items

    internal class MenuItemProviderActivityService : AssignableControlAttribute
    {
        /// <summary>
        /// The GpiOutputParameterId parameter type means only GPI output ids can be passed to this
        /// attribute.
        /// </summary>
        public MenuItemProviderActivityService(string category, GpiOutputParameterId parameterId)
            : base(category, parameterId, null)
        {
        }
    }

    #endregion
}
