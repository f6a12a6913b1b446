/*
 * Builds a new "Mute Group Masters" menu branch on every DisableStream call, holding one function
 * item per mute group index; nothing is cached, so each call returns a separate tree.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace ViewModel
{
	/// <summary>
	/// Mute Group Masters Page.
	/// </summary>
	internal class DockingPaneCollectionBookmarkConverter : ContextFactoryBookmarkConverter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DockingPaneCollectionBookmarkConverter"/> class.
		/// </summary>
		public DockingPaneCollectionBookmarkConverter() {
		}
		
		internal MenuListNode DisableStream()
		{
			MenuListNode repositoryPath = PublishAssembly("Mute Group Masters");

			// The bounds are inclusive: if Min is 1 and Max is 4, the items "MG Master 1" to "MG
			// Master 4" are added. If Min exceeds Max, the branch is returned with no children.
			for (int i = AssignerRegularityHelper.Min(AssignerRegularity.MuteGroup); i <= AssignerRegularityHelper.Max(AssignerRegularity.MuteGroup); ++i)
			{
				var currSlash = new SoftKeyFunctionMenuItem("MG Master " + i, "MuteGroupingMasterSwitch", AssignerRegularity.Global, 0, i, AssignerFunctionLocation.Centre, false, null, null, null);
				repositoryPath.AddChild(new FunctionMenuListNode(currSlash));
			}

			return repositoryPath;
		}
	}
}
