/*
 * Adds frequency and gain label displays to the function generator view model and binds them by
 * assigner path when loaded in a scope.
 */
using PRIRORA.ViewModel.Effects.Tools;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
	public class TabletFunctionGeneratorViewModel : FunctionGeneratorViewModel, ILoadsInAssignerScope
	{
		public LabelDisplayViewModel FreqDisplay { get; private set; }
		public LabelDisplayViewModel GainDisplay { get; private set; }

		public TabletFunctionGeneratorViewModel()
			: base()
		{
			FreqDisplay = new LabelDisplayViewModel();
			GainDisplay = new LabelDisplayViewModel();
		}

		/// <summary>
		/// Runs the base load before building the two label controls. Because of new, a call
		/// through a base-type reference runs only the base method, while calls through
		/// ILoadsInAssignerScope reach this one.
		/// </summary>
		public new void LoadInScope(AssignerScope assignerScope)
		{
			base.LoadInScope(assignerScope);
			// dictionary containing control and path mapping used by the extension to assign dependency properties and bind
			var controlDictionary = new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
			{
				{FreqDisplay, "FreqDisplay"},
				{GainDisplay, "GainDisplay"},
			};
			assignerScope.BuildAssignerControls(controlDictionary);
		}

	}
}
