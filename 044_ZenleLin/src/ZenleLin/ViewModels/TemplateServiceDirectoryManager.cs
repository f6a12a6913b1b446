/*
 * Derives from AssignableControlAttribute; its constructor only hands a caption ID and a
 * DeviceParameterId to the base.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
	internal class TemplateServiceDirectoryManager : AssignableControlAttribute
	{
		public TemplateServiceDirectoryManager(string captionID, DeviceParameterId firstAddress)
			: base(captionID, firstAddress)
		{
		}
	}
}
