/*
 * Declares a destination menu view model that hands the four production automation regularities
 * (plain, Tb, Ident and Tone) to its base constructor.
 */
#region Using Directives

using PRIRORA.NetworkTypes;

#endregion

namespace PRIRORA.ViewModel.PathAssignmentMenu
{
    public sealed class ProductionAutomationDestMenuViewModel : DestMenuViewModel
	{
		public ProductionAutomationDestMenuViewModel() : base(new[]
		{
			AssignerRegularity.ProductionAutomation,
			AssignerRegularity.ProductionAutomationTb,
			AssignerRegularity.ProductionAutomationIdent,
			AssignerRegularity.ProductionAutomationTone
		}) { }
	}
}
