/*
 * Base for controller families that have no MADI ports. It passes null to the base constructor and
 * reports zero ports per range, and any request for port range drivers or controllers throws
 * NotSupportedException.
 */
using System;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;

namespace BulkIO.GenericControl
{
   abstract class NoMadiPortsFamilyController : BulkIOFamilyController
   {
      protected NoMadiPortsFamilyController()
         : base(null, null)
      {
      }

      public override Int32 NumMadiPortsPerRange { get { return 0; } }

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
