/*
 * Builds four GPI and four GPO view models, numbered 1 to 4, in read-only observable collections
 * exposed as the "Inputs" and "Outputs" components; the constructor fills both collections, then
 * registers every element as a child.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.MadiBridge.ViewModels
{
	public class GpioRangeVm: ContainerViewModel, IGpioRangeVm
	{
		private ReadOnlyObservableCollection<IGpiVm> gpis;
		private ReadOnlyObservableCollection<IGpoVm> gpos;

		public GpioRangeVm()
		{
			BuildGpios();


			// Runs after BuildGpios, since Gpis is null before it; Cast throws if an element isn't
			// a GpiVm.
			AddChildren(Gpis.Cast<GpiVm>());
			AddChildren(Gpos.Cast<GpoVm>());
		}


		[AssignableComponent("Inputs")]
		public ReadOnlyObservableCollection<IGpiVm> Gpis
		{
			get
			{
				return gpis;
				}
			private set
			{
				gpis = value;
				}
		}

		[AssignableComponent("Outputs")]
		public ReadOnlyObservableCollection<IGpoVm> Gpos
		{
			get
			{
				return gpos;
				}
			private set
			{
				gpos = value;
				}
		}


		private void BuildGpios()
		{
			// Range(1, 4) yields 1, 2, 3, 4, so numbering starts at 1.
			Gpis = ( new ReadOnlyObservableCollection<IGpiVm>( new ObservableCollection<IGpiVm>( Enumerable.Range( 1, 4 ).Select( number => new GpiVm{GpiNumber = number} ).ToArray() ) ) );
			
			Gpos = ( new ReadOnlyObservableCollection<IGpoVm>( new ObservableCollection<IGpoVm>( Enumerable.Range( 1, 4 ).Select( number => new GpoVm{GpoNumber = number} ).ToArray() ) ) );
		}
	}
}
