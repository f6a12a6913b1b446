/*
 * Derives from AssignableControlAttribute, forwarding a caption ID and a GpiOutputParameterId
 * unchanged to the base constructor.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
	internal class SymbolSiteDirectoryManager : AssignableControlAttribute
	{		
		public SymbolSiteDirectoryManager(string captionID, GpiOutputParameterId firstAddress)
			: base(captionID, firstAddress)
		{
 
		}
	}
}
