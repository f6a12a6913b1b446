/*
 * Holds the child view-models of one insert point and binds them to assigner controls whose scope
 * names are built from Name. Loading uses an insert-context scope for the title, the route LEDs,
 * the route lists and the inserted effect. It uses a separate insert scope for the button and for
 * the insert box. Name must be set before LoadInScope, because every scope string includes it.
 */
using PRIRORA.Effects.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Data
{
	public class InsertPointViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public const string ControlNamePrefix = "InsertContext";

		public InsertPointViewModel()
		{
			AddChildren(
				Title = new LabelDisplayViewModel(),
				InRouteStatus = new LedAssignerControlViewModel(),
				OutRouteStatus = new LedAssignerControlViewModel(),
				InsertedEffect = new InsertedEffectViewModel(),
				SendRoutes = new RouteNamesAssignerControlViewModel(),
				ReturnRoutes = new RouteNamesAssignerControlViewModel(),
				InsertButton = new LedSwitchAssignerControlViewModel(),
				InsertBox = new PRIRORA.ViewModel.Channel.InsertBoxViewModel()

			);
		}

		internal string Name { get; set; }
		public LabelDisplayViewModel Title { get; private set; }
		public LedAssignerControlViewModel OutRouteStatus { get; private set; }
		public LedAssignerControlViewModel InRouteStatus { get; private set; }
		public InsertedEffectViewModel InsertedEffect { get; private set; }
		public RouteNamesAssignerControlViewModel SendRoutes { get; private set; }
		public RouteNamesAssignerControlViewModel ReturnRoutes { get; private set; }
		public LedSwitchAssignerControlViewModel InsertButton { get; private set; }
		public PRIRORA.ViewModel.Channel.InsertBoxViewModel InsertBox { get; private set; }

		public void LoadInScope( AssignerScope assignerScope )
		{
			// With Name "2", for example, the scope becomes "InsertContext2.".
			string scope = ControlNamePrefix + Name + ".";
			using( AssignerScope insertPointScope = assignerScope.Extend( scope ) )
			{
				// The inserted effect loads one level deeper, under a further "FXImage." extension
				// of the insert-context scope.
				InsertedEffect.LoadInScope( insertPointScope.Extend( "FXImage." ) );
				insertPointScope.BuildAssignerControls(
					new Dictionary<IBuildsAssignerControl, string>
					{
					{ Title, "TitleName" },
					{ OutRouteStatus, "InsertLedOut" },
					{ InRouteStatus, "InsertLedIn" },
					{ SendRoutes, "SendRoutes" },
					{ ReturnRoutes, "ReturnRoutes" }
					}
				);
			}

			// With the same Name "2" this gives "Insert2.", which lacks the InsertContext prefix
			// used above.
			string insertButtonScope = "Insert" + Name + ".";
			using( AssignerScope insertContextScope = assignerScope.Extend( insertButtonScope ) )
			{
				insertContextScope.BuildAssignerControls(
					new Dictionary<IBuildsAssignerControl, string>
					{
						{ InsertButton, "InsertButton" },
					}
				);
			}

			// The insert box loads under the same "Insert" + Name + "." string, but through
			// ExtendAndLoad, after the using block has already disposed the scope that built the
			// button.
			assignerScope.ExtendAndLoad( new Dictionary<string,ILoadsInAssignerScope>
			{
				{ insertButtonScope,InsertBox }, 
			} );
		}
	}
}
