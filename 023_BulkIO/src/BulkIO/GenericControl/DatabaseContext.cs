/*
 * Abstract base controller for families that have no MADI port ranges. It passes null for both
 * base constructor arguments and reports zero ports per range. It throws NotSupportedException
 * whenever range drivers or controllers are requested.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using MadiPortRangeDriver = PRIRORA.BulkIO.MadiPortRangeDriver;
using MadiPortRangeController = PRIRORA.BulkIO.GenericControl.MadiPortRangeController;
using System;

namespace BulkIO.GenericControl
{
    internal abstract class DatabaseContext
        : BulkIOFamilyController
    {
        protected DatabaseContext()
            : base(null, null)
        {
        }

        public override int NumMadiPortsPerRange
        {
            get { return 0; }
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
