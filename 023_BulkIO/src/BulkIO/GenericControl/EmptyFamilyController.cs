/*
 * A family controller base with no MADI port ranges: it passes null for both base constructor
 * arguments, reports zero ports per range, and rejects any request for range drivers or
 * controllers.
 */
namespace BulkIO.GenericControl
{
    #region Usings
    using System;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    #endregion

    internal abstract class EmptyFamilyController : BulkIOFamilyController
    {
        protected EmptyFamilyController() : base ( null, null ) {}

        public override Int32 NumMadiPortsPerRange
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Throwing keeps callers from building ranges for a family whose port count per range is
        /// zero.
        /// </summary>
        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            throw new NotSupportedException();
        }

        protected override MadiPortRangeController[] GetMadiPortRangeControllers ( MadiPortRangeDriver[] madiPortRangeDrivers )
        {
            throw new NotSupportedException();
        }
    }
}
