/*
 * Three attribute classes derived from AssignableControlAttribute, each passing a parent URI, one
 * kind of parameter identifier and null to the base constructor; they differ only in accepting a
 * GPI input, GPI output or device parameter identifier.
 */
using System.Xml.Serialization;

using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    internal class PageResolverEditorSerializer : AssignableControlAttribute
    {
        /// <summary>
        /// The body is empty, so the attribute holds only what the base constructor stores.
        /// </summary>
        public PageResolverEditorSerializer(string parentUri, GpiInputParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {

        }
    }

    internal class ReferenceSettingsEditorSerializer : AssignableControlAttribute
    {
        public ReferenceSettingsEditorSerializer(string parentUri, GpiOutputParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {

        }
    }

    internal class DatabaseStreamEditorSerializer : AssignableControlAttribute
    {
        public DatabaseStreamEditorSerializer(string parentUri, DeviceParameterId cancelAvailable) : base(parentUri, cancelAvailable, null)
        {

        }
    }
}
