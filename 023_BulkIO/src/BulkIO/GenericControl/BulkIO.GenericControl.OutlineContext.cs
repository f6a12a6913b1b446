/*
 * Abstract base for BulkIO family controllers that have no MADI port ranges. It passes null for
 * both base constructor arguments and reports zero ports per range. It throws
 * NotSupportedException if either range factory method is called.
 */
namespace BulkIO.GenericControl
{
	using System;
	using System.ComponentModel.Composition;
	using System.ComponentModel.Composition.Hosting;
	using System.ComponentModel.Composition.Primitives;

	using PRIRORA.BulkIO;
	using PRIRORA.BulkIO.GenericControl;

	internal abstract class OutlineContext : BulkIOFamilyController
	{
		protected OutlineContext() : base(null, null)
		{
		}
		
		public override int NumMadiPortsPerRange
		{
			get
			{
				return 0;
			}
		}

		protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
		{
			throw new NotSupportedException();
		}

		protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
		{
			throw new NotSupportedException();
		}
	}
}
