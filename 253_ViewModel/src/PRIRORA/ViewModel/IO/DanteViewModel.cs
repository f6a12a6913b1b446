/*
 * Dante network port view model that adds a fitted indicator, a recorder host and a parameter
 * display to the inherited MADI port behaviour, and loads all three in one assigner scope.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIConfig;

namespace PRIRORA.ViewModel.IO
{
	public class DanteViewModel : MadiPortViewModel
	{
		#region Construction

		internal DanteViewModel()
			: base(AssignerRegularity.PerNetworkIOCard, 1, 0)
		{
			PortNumber = 1;
			// The children are assigned to their members inside the initializer, so Load and
			// Dispose can reach them.
			AddChildren(new UIFramework.ViewModel[]
				{
					IsFitted = new LedAssignerControlViewModel(),
					_recorderHost = new global::ViewModel.RecorderHostViewModel("Dante"),
					SelectedValueDisplayString = new ValueDisplayStringViewModel()
				});
		}

		#endregion
		#region Fields

		global::ViewModel.RecorderHostViewModel _recorderHost;

		#endregion
		#region Properties

		public LedAssignerControlViewModel IsFitted { get; private set; }
		public RecorderViewModel Recorder { get { return _recorderHost.Recorder; } }

		#endregion
		#region Functions

		public override void Load()
		{
			base.Load();

			// The base port loads first. The scope is disposed once the three controls have been
			// configured and loaded in it.
			using (var scope = BuildAssignerScope(""))
			{
				IsFitted.ConfigureAndLoadAssignerControl(scope, "CardIsFitted");
				SelectedValueDisplayString.ConfigureAndLoadAssignerControl(scope, "ParamDisplay");
				_recorderHost.LoadInScope(scope);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					SelectedValueDisplayString = null;
					_recorderHost = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion
	}
}
