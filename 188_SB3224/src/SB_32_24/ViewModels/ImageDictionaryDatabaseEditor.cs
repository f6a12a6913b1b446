/*
 * Attribute that pairs an output ID with a DigitalOutputParameterId and forwards both to the base
 * constructor, leaving its third argument null.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class ImageDictionaryDatabaseEditor : AssignableControlAttribute
    {
        public ImageDictionaryDatabaseEditor(string outputID, DigitalOutputParameterId firstLog) : base(outputID, firstLog, null)
        { }
    }
}
