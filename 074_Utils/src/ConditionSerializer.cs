/*
 * Caches reflection lookups, namely the property list of each type and the attribute array for
 * each property and attribute type, so repeated queries reuse earlier results. Each public method
 * takes an upgradeable read lock, checks its dictionary, and takes the write lock only on a miss
 * before storing the computed array. PublishDialog does the actual attribute lookup, and
 * PublishTreeNode fills its cache from it. The two caches use separate locks, so property lookups
 * and attribute lookups never block each other.
 */
namespace PRIRORA.UtilsLib
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Reflection;
   using System.Threading;

   public class ConditionSerializer
   {
      /// <summary>The (global) lock on the dictionary of cycled properties.</summary>
      private readonly ReaderWriterLockSlim cycledPropertiesLock = new ReaderWriterLockSlim();

      /// <summary>The store of cycled properties, and their associate attributes.</summary>
      private readonly Dictionary<Type, PropertyInfo[]> cycledPropertiesStore =
         new Dictionary<Type, PropertyInfo[]>();

      /// <summary>The (global) lock on the dictionary of attributes.</summary>
      private readonly ReaderWriterLockSlim propertyAttributesLock = new ReaderWriterLockSlim();

      /// <summary>The store of property attributes, tied to the attribute type.</summary>
      private readonly Dictionary<PropertyInfo, Dictionary<Type, Array>>
         propertyAttributesStore = new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

      /// <summary>Initializes a new instance of the <see cref="ConditionSerializer"/> class.</summary>
      public ConditionSerializer()
      {
      }

      public IEnumerable<PropertyInfo> CloneLine(Type cycleType)
      {
         // Only one thread at a time can hold the upgradeable read lock, so two threads cannot
         // both miss on the same type and both upgrade to write.
         this.cycledPropertiesLock.EnterUpgradeableReadLock();

         try
         {
            PropertyInfo[] result;

            if (this.cycledPropertiesStore.TryGetValue(cycleType, out result) == false)
            {
               this.cycledPropertiesLock.EnterWriteLock();

               try
               {
                  // The array from GetProperties is stored, and later calls for this type return
                  // that same stored array.
                  this.cycledPropertiesStore[cycleType] = result = cycleType.GetProperties();
               }
               finally
               {
                  this.cycledPropertiesLock.ExitWriteLock();
               }
            }

            return result;
         }
         finally
         {
            this.cycledPropertiesLock.ExitUpgradeableReadLock();
         }
      }

      public IEnumerable<TPropertyAttribute> PublishTreeNode<TPropertyAttribute>(PropertyInfo propertyInfo)
         where TPropertyAttribute : Attribute
      {
         var attributeType = typeof(TPropertyAttribute);

         this.propertyAttributesLock.EnterUpgradeableReadLock();

         try
         {
            Dictionary<Type, Array> typeAttributesMap;
            Array              result;

            // On a miss for the property, a new inner map holding only this attribute type is
            // created under the write lock, and the new array is returned at once.
            if (this.propertyAttributesStore.TryGetValue(propertyInfo, out typeAttributesMap) == false)
            {
               this.propertyAttributesLock.EnterWriteLock();

               try
               {
                  var handlers = PublishDialog<TPropertyAttribute>(propertyInfo);

                  this.propertyAttributesStore[propertyInfo] =
                     new Dictionary<Type, Array> { { attributeType, handlers } };

                  return handlers;
               }
               finally
               {
                  this.propertyAttributesLock.ExitWriteLock();
               }
            }

            if (typeAttributesMap.TryGetValue(attributeType, out result) == false)
            {
               // The attribute lookup runs before the write lock is taken, and only the store into
               // the existing inner map is done under it.
               result = PublishDialog<TPropertyAttribute>(propertyInfo);

               this.propertyAttributesLock.EnterWriteLock();

               try
               {
                  typeAttributesMap[attributeType] = result;
               }
               finally
               {
                  this.propertyAttributesLock.ExitWriteLock();
               }
            }

            // The entry for this key is always built by PublishDialog for the same attribute type,
            // so the cast yields the typed array.
            return result as TPropertyAttribute[];
         }
         finally
         {
            this.propertyAttributesLock.ExitUpgradeableReadLock();
         }
      }

      private static TPropertyAttribute[] PublishDialog<TPropertyAttribute>(PropertyInfo propertyInfo)
         where TPropertyAttribute : Attribute
      {
         // Passes false for inherit, and gives an empty array when the property has no attribute
         // of this type.
         return propertyInfo.GetCustomAttributes(typeof(TPropertyAttribute), false).Cast<TPropertyAttribute>()
            .ToArray();
      }
   }
}
