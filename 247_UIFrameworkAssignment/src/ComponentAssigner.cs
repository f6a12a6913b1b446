using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace UIFramework.Assignment
{
	/// <summary>
	/// Assigns the controls that a <see cref="Loader"/> has read to their functions, building each in its scope first when
	/// asked to.
	/// </summary>
	public sealed class ComponentAssigner : DisposableObject
	{
		private readonly Loader m_loader;

		private readonly bool m_buildControls;

		public ComponentAssigner(Loader loader, bool buildControls)
		{
			PriroraAssert.Assert(loader != null, "loader != null");

			m_loader = loader;
			m_buildControls = buildControls;
		}

		public void AssignComponents()
		{
			foreach (var control in m_loader.Controls)
			{
				if (m_buildControls)
				{
					control.Builder.BuildAssignerControl(control.Scope, control.ControlName);
				}

				var viewModel = control.Builder as AssignerControlViewModel;
				if (control.FunctionId != null && viewModel != null)
				{
					viewModel.AssignControlToFunction(control.FunctionId);
				}
			}
		}
	}
}
