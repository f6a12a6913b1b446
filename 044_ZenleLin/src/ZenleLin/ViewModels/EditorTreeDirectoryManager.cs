/*
 * Derives from AssignableControlAttribute, passing a caption ID and a GpiInputParameterId straight
 * to its base constructor.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
	internal class EditorTreeDirectoryManager : AssignableControlAttribute
	{
		public EditorTreeDirectoryManager(string captionID, GpiInputParameterId firstAddress)
			: base(captionID, firstAddress)
		{
		}
	}
}
