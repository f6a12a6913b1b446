/*
 * Builds the view-model tree for a numbered set of Dante modules. The container creates modules
 * numbered 1 to moduleCount and puts each one into an observable collection. Only module number 2
 * gets the variant that has an extra SrcEnabled switch. The collection is exposed through a
 * read-only wrapper and each module is also registered as a child. Both module classes add their
 * child controls in their constructors, and each gets its Number from an object initializer after
 * construction.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.SB_16_12.ViewModels
{
	public class DanteModulesViewModel : ContainerViewModel, IDanteModulesVm
	{
		/// <summary>
		/// For moduleCount 3, the modules are 1 (plain), 2 (with SrcEnabled) and 3 (plain). A count
		/// of 0 gives an empty collection, and a negative count makes Enumerable.Range throw.
		/// </summary>
		public DanteModulesViewModel(int moduleCount = 0)
		{
			var modulesCollection = new ObservableCollection<IDanteModuleVm>(Enumerable.Range(1, moduleCount)
																						.Select<int, IDanteModuleVm>(x => x == 2 ? new DanteModuleWithSrcViewModel { Number = x } : new DanteModuleViewModel { Number = x }));
			// The read-only wrapper shares the underlying collection, so Modules shows what is in
			// modulesCollection and callers cannot add or remove items.
			this.Modules = new ReadOnlyObservableCollection<IDanteModuleVm>(modulesCollection);
			// Cast<ViewModel> works only while both module types derive from ViewModel; otherwise
			// it throws when AddChildren enumerates it.
			AddChildren(modulesCollection.Cast<ViewModel>());
		}

		[AssignableComponent("Modules")]
		public ReadOnlyObservableCollection<IDanteModuleVm> Modules { get; private set; }
	}

	[ScopeNamePrefix("DanteModule.")]
	public class DanteModuleViewModel : ContainerViewModel, IDanteModuleVm
	{
		private int danteModuleNumber;

		public DanteModuleViewModel()
		{
			AddChildren(IsFitted = new LedAssignerControlViewModel());
		}

		[ScopeIndexSpecifierProperty]
		public int Number
		{
			get => this.danteModuleNumber;
			set => this.danteModuleNumber = value;
		}

		/// <summary>
		/// This key uses the DanteModule prefix, while the SrcEnabled variant uses DanteModuleSrc,
		/// so plain and SrcEnabled modules map to separate assignment keys.
		/// </summary>
		[AssignableControl("IsFitted", "SB_16_12.DanteModule.Fitted")]
		public LedAssignerControlViewModel IsFitted { get; private set; }
	}

	[ScopeNamePrefix("DanteModuleWithSrc.")]
	public class DanteModuleWithSrcViewModel : ContainerViewModel, IDanteModuleWithSrcVm, IDanteModuleVm
	{
		private int danteModuleNumber;

		public DanteModuleWithSrcViewModel()
		{
			AddChildren(IsFitted = new LedAssignerControlViewModel(),
						SrcEnabled = new LedSwitchAssignerControlViewModel());
		}

		[ScopeIndexSpecifierProperty]
		public int Number
		{
			get => this.danteModuleNumber;
			set => this.danteModuleNumber = value;
		}

		[AssignableControl("IsFitted", "SB_16_12.DanteModuleSrc.Fitted")]
		public LedAssignerControlViewModel IsFitted { get; private set; }

		[AssignableControl("SrcEnabled", "SB_16_12.DanteModuleSrc.SrcEnabled")]
		public LedSwitchAssignerControlViewModel SrcEnabled { get; private set; }
	}
}
