/*
 * Holds one BPM value display, whose typed input excludes units, as a child view model and hands
 * building and destroying of its assigner control to that child. Destroy returns false when BPM is
 * null.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System.Xml.Serialization;

namespace PRIRORA.Effects.ViewModels.Delay
{
	public class BPMViewModel : UIFramework.ViewModel, IBuildsAssignerControl
	{
		public BPMViewModel()
		{
			AddChildren
				(
					BPM = new ValueDisplayStringViewModel() { InputTextIncludesUnits = false }
				);
		}

		public ValueDisplayStringViewModel BPM { get; set; }

		public bool BuildAssignerControl( AssignerScope assignerScope, string controlName )
		{
			return BPM.BuildAssignerControl( assignerScope, controlName );
		}

		public bool DestroyAssignerControl()
		{
			return BPM?.DestroyAssignerControl() == true;
		}
	}
}
