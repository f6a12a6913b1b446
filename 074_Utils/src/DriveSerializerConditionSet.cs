/*
 * Abstract base that implements IAccessesService<TService> explicitly, with both AccessService
 * overloads throwing NotSupportedException, so calls made through the interface fail at run time.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
   #region  Access-by-closure types
   internal abstract class DriveSerializerConditionSet<TService> : IAccessesService<TService>
      where TService : class
   {
      // default constructor
      protected DriveSerializerConditionSet()
      {
      }

      bool IAccessesService<TService>.AccessService(Action<TService> controlsHierarchy)
      {
         throw new NotSupportedException();
      }

      T0 IAccessesService<TService>.AccessService<T0>(Func<TService, T0> action)
      {
         throw new NotSupportedException();
      }
   }
   #endregion
}
