/*
 * Adapts a path to the event manager's path interface. The in-use flag and its change event are
 * forwarded straight to the wrapped path, while the regular and regularity pair is captured once
 * when the adapter is built.
 */
using System;
using PathLib = PRIRORA.AudioServer.PathLib.Path;
using PRIRORA.NetworkTypes;
using PRIRORA.EventManagement.Hosts.AudioServerInterfaces;
using PRIRORA.UtilsLib;

namespace AudioServer
{
   class FunctionFactory : IEventManagerAccessiblePath
   {
      readonly PathLib path;
      readonly RegularAndRegularity regularAndAssignerRegularOffset;

      public FunctionFactory(PathLib path)
      {
         PriroraAssert.Assert(path != null);
         this.path = path;
         // The path's regularity and regular are read only here, so the interface property returns
         // this stored pair rather than querying the path again.
         regularAndAssignerRegularOffset = new RegularAndRegularity(path.Regularity, path.Regular);
      }

      event EventHandler IEventManagerAccessiblePath.InUseChanged
      {
         add { path.InUseChanged += value; }
         remove { path.InUseChanged -= value; }
      }

      bool IEventManagerAccessiblePath.InUse => path.InUse;

      RegularAndRegularity IEventManagerAccessiblePath.RegularAndRegularity => regularAndAssignerRegularOffset;
   }
}
