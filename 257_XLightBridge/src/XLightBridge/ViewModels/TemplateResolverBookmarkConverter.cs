/*
 * Declares an attribute type that adds no members of its own and forwards both constructor
 * arguments unchanged to AssignableControlAttribute.
 */
using System;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;

namespace XLightBridge.ViewModels
{
    class TemplateResolverBookmarkConverter: AssignableControlAttribute
    {
        /// <summary>
        /// Nothing is stored here, so whatever handling the two arguments get happens in the base
        /// constructor.
        /// </summary>
        public TemplateResolverBookmarkConverter(String parentUri, DeviceParameterId cancelAvailable) : base(parentUri, cancelAvailable)
        {
        }
    }
}
