/*
 * Groups three LED switch controls, ShowMag, ShowPhase and ShowIr, that toggle which graphs the
 * transfer function analyser shows. The constructor creates the switches and registers them as
 * children. LoadInScope then narrows the given assigner scope by the stored prefix and binds each
 * switch under its own name inside that narrowed scope.
 */
namespace PRIRORA.Effects.ViewModels.Tools.TransferFunctionAnalyser
{
	using System.Collections.Generic;
	using PRIRORA.UIFramework.Assigner;

	/// <summary>
	/// Transfer function analyser observation graph selection view model.
	/// </summary>
	// ReSharper disable once InconsistentNaming
	public class TfAnalyserGraphSelectionViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		#region Private fields
		private readonly string _pathPrefix;
		private LedSwitchAssignerControlViewModel _showMag;
		private LedSwitchAssignerControlViewModel _showPhase;
		private LedSwitchAssignerControlViewModel _showIr;
		#endregion

		#region Constructor
		/// <summary>
		/// The prefix is only stored here and is applied later in LoadInScope, where it extends the
		/// caller's scope.
		/// </summary>
		public TfAnalyserGraphSelectionViewModel(string ctrlNamePrefix = "")
		{
			_pathPrefix = ctrlNamePrefix;
			// Assigning through the private setters inside the AddChildren call makes the
			// properties and the registered children the same three instances.
			AddChildren(ShowMag = new LedSwitchAssignerControlViewModel(), ShowPhase = new LedSwitchAssignerControlViewModel(), ShowIr = new LedSwitchAssignerControlViewModel());
		}
		#endregion

		#region Public properties

		public LedSwitchAssignerControlViewModel ShowMag { get => _showMag; private set => _showMag = value; }

		public LedSwitchAssignerControlViewModel ShowPhase { get => _showPhase; private set => _showPhase = value; }

		public LedSwitchAssignerControlViewModel ShowIr { get => _showIr; private set => _showIr = value; }
		#endregion

		#region Public methods

		public void LoadInScope(AssignerScope assignerScope)
		{
			// The extended scope lives only for the using block, so it is disposed once the three
			// switches are bound.
			using (var tgScope = assignerScope.Extend(_pathPrefix))
			{
				// Each dictionary key is a control and its value is the name it is bound by under
				// the prefixed path.
				tgScope.BuildAssignerControls(
					new Dictionary<IBuildsAssignerControl, string>
					{
						{ShowMag, "ShowMag"},
						{ShowPhase, "ShowPhase"},
						{ShowIr, "ShowIr"}
					}
				);
			}
		}

		#endregion
	}
}
