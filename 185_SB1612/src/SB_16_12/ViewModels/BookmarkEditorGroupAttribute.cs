/*
 * Marks a member with an assignable-control attribute, passing handlerCount and a
 * DeviceParameterId to AssignableControlAttribute unchanged.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
	internal class BookmarkEditorGroupAttribute : AssignableControlAttribute
	{
		public BookmarkEditorGroupAttribute(string handlerCount, DeviceParameterId generatorList) :
			base(handlerCount, generatorList)
		{
		}
	}
}
